/*
 * Shows a progress bar and status text for work described by a QProgressInfo held in the Info
 * dependency property. Assigning Info pushes its Index and Description to the controls through two
 * delegates invoked on the window's dispatcher, and an Index of -100 closes the window. Between
 * assignments, a rendering handler keeps the controls in step with the current Info.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Velnetec.QFEM.Views.WPF
{
    using Velnetec.QFEM.General.Common;

    public partial class QWaitDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// UpdateProgressBarDelegate matches DependencyObject.SetValue and
        /// UpdateDescriptionDelegate matches SetStatusText; the constructor binds each to its
        /// target.
        /// </summary>
        public delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);
        UpdateProgressBarDelegate updateProgressBarDelegate = null;
        public delegate void UpdateDescriptionDelegate(string description);
        UpdateDescriptionDelegate updateDescriptionDelegate = null;

        #region Dependency Property
        public static readonly DependencyProperty InfoProperty =
            DependencyProperty.Register("Info", typeof(QProgressInfo),
            typeof(QWaitDialog),
            new FrameworkPropertyMetadata(
                new PropertyChangedCallback(QWaitDialog.Info_PropertyChanged)));
        /// <summary>
        /// Runs on the thread that set Info, which must be the window's own thread, as for any
        /// dependency property. The synchronous Invoke calls pass ProgressBar.ValueProperty with
        /// nfo.Index, then the description; a null new value changes nothing.
        /// </summary>
        private static void Info_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            QWaitDialog qWaitDialog = (QWaitDialog)dobj;
            QProgressInfo nfo = e.NewValue as QProgressInfo;
            if (nfo != null)
            {
                // The window closes first; the two updates below still run afterwards.
                if (nfo.Index == -100)
                    qWaitDialog.Close();
                qWaitDialog.Dispatcher.Invoke(qWaitDialog.updateProgressBarDelegate, System.Windows.Threading.DispatcherPriority.Background,
                    new object[] { System.Windows.Controls.ProgressBar.ValueProperty, nfo.Index });
                qWaitDialog.Dispatcher.Invoke(qWaitDialog.updateDescriptionDelegate, System.Windows.Threading.DispatcherPriority.Background,
                    new object[] { nfo.Description });
            }
        }

        public QProgressInfo Info
        {
            get { return (QProgressInfo)GetValue(InfoProperty); }
            set { SetValue(InfoProperty, value); }
        }

        #endregion Dependency Property

        public QWaitDialog()
        {
            InitializeComponent();
            this.DataContext = this;
            updateProgressBarDelegate = progressBar.SetValue;
            updateDescriptionDelegate = SetStatusText;
            // Fires once per rendered frame. Index and Description are copied every frame, so
            // changes to fields of the same Info object show up without Info being reassigned.
            // The static event is left when the dialog closes, so it does not keep the window alive.
            System.Windows.Media.CompositionTarget.Rendering += CompositionTarget_Rendering;
            this.Closed += (sender, e) => System.Windows.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;
        }

        private void SetStatusText(string sNewText)
        {
            this.statusText.Text = sNewText;
        }

        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Nothing is shown until Info is first set.
            if (this.Info == null)
                return;
            this.statusText.Text = this.Info.Description;
            this.progressBar.SetValue(System.Windows.Controls.ProgressBar.ValueProperty, this.Info.Index);
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion PropertyChanged

    }
}

/*
 * Runs the invoice screen: it holds the current QFEMConfig, the issued and received invoice lists
 * and the selected invoice, and exposes them for binding through change notifications. Loading,
 * downloading and sending are handed to QFEMDocumentsHelper, each call wrapped by
 * RunWithWaitDialog, which shows a progress window and closes it when the work returns or throws.
 * Settings pass through ApplyConfig, which swaps the shared config, copies company name and VAT
 * number into dependency properties and raises ConfigChanged. Populate and Send read that shared
 * config, so until LoadConfig or OpenSettings runs they use the default instance created with the
 * field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Velnetec.QFEM.Views.WPF
{
    using Velnetec.QFEM.General.Common;

    /// <summary>
    /// La vista principale: le fatture emesse e ricevute con le loro notifiche, e la fattura scelta.
    /// Il lavoro lo fa QFEMDocumentsHelper; questa vista lo avvia e ne mostra il risultato.
    /// </summary>
    public partial class QFEMView : UserControl, INotifyPropertyChanged
    {
        public delegate void ConfigChangedHandler(QFEMConfig qFEMConfig);
        /// <summary>Le impostazioni sono state caricate o cambiate</summary>
        public event ConfigChangedHandler ConfigChanged;

        /// <summary>
        /// Registered as a dependency property so the view's own bindings or a host can bind to it;
        /// ApplyConfig writes it from the config on every load or change.
        /// </summary>
        public static readonly DependencyProperty DesDittaProperty = DependencyProperty.Register("DesDitta", typeof(string), typeof(QFEMView));
        public string DesDitta
        {
            get { return (string)GetValue(DesDittaProperty); }
            set { SetValue(DesDittaProperty, value); }
        }

        public static readonly DependencyProperty PIVAProperty = DependencyProperty.Register("PIVA", typeof(string), typeof(QFEMView));
        public string PIVA
        {
            get { return (string)GetValue(PIVAProperty); }
            set { SetValue(PIVAProperty, value); }
        }

        /// <summary>
        /// Stored by SetQFEMHandle and kept for the lifetime of the view.
        /// </summary>
        private IntPtr qfemHandle;
        private QFEMConfig qFEMConfig = new QFEMConfig();
        private List<QFatturaElettronica> fattureEmesse = new List<QFatturaElettronica>();
        private List<QFatturaElettronica> fattureRicevute = new List<QFatturaElettronica>();
        private QFatturaElettronica selectedFattura;

        /// <summary>
        /// The setters replace the whole list and raise PropertyChanged, because a List does not
        /// notify on its own; adding to the existing list would leave a bound ListView showing the
        /// old items.
        /// </summary>
        public List<QFatturaElettronica> FattureEmesse
        {
            get { return fattureEmesse; }
            private set { fattureEmesse = value; RaisePropertyChanged("FattureEmesse"); }
        }
        public List<QFatturaElettronica> FattureRicevute
        {
            get { return fattureRicevute; }
            private set { fattureRicevute = value; RaisePropertyChanged("FattureRicevute"); }
        }
        public QFatturaElettronica SelectedFattura
        {
            get { return selectedFattura; }
            private set { selectedFattura = value; RaisePropertyChanged("SelectedFattura"); }
        }

        public QFEMView()
        {
            InitializeComponent();
            // Only the inner panel gets this view as its DataContext, so the UserControl's own
            // DataContext stays whatever the host gives it.
            rootPanel.DataContext = this;
            // The viewer reports through this callback; with an exception its message is shown,
            // otherwise the title alone serves as the text.
            viewer.ShowErrorMessageIfNeeded = (itNeeds, exception, title) =>
            {
                if (itNeeds)
                    MessageBox.Show(Window.GetWindow(this), exception == null ? title : exception.Message, title);
            };
        }

        public void SetQFEMHandle(IntPtr handle)
        {
            qfemHandle = handle;
        }

        /// <summary>
        /// Carica le impostazioni salvate; true quando ci sono e la loro struttura di cartelle è a posto
        /// </summary>
        public bool LoadConfig()
        {
            QFEMConfig loaded = QFEMConfig.Load();
            Exception ex;
            // Short-circuit: the folder tree under FolderRootQFEM is created only when a saved
            // config was read, and a folder failure yields false although the loaded config is
            // still applied.
            bool bRetVal = loaded != null && QFatturaElettronicaHelper.CreateQFEMFolders(loaded.FolderRootQFEM, out ex);
            // With no saved config a fresh default QFEMConfig is applied, so ConfigChanged fires
            // in both cases.
            ApplyConfig(loaded ?? new QFEMConfig());
            return bRetVal;
        }

        /// <summary>
        /// Apre le impostazioni; su OK le salva e, con bPopulate, ricarica le fatture
        /// </summary>
        public void OpenSettings(bool bPopulate)
        {
            // The dialog edits QFEMConfigTmp, not the live config, so Cancel leaves the current
            // settings untouched.
            QSettings qSettings = new QSettings(qFEMConfig) { Owner = Window.GetWindow(this) };
            if (qSettings.ShowDialog() == true)
            {
                Exception ex;
                if (!qSettings.QFEMConfigTmp.Save(out ex))
                    MessageBox.Show(Window.GetWindow(this), ex.Message, "Errore nel salvataggio delle impostazioni");
                // Applied even when saving failed: the new settings take effect for this session
                // after the error message.
                ApplyConfig(qSettings.QFEMConfigTmp);
                if (bPopulate)
                    Populate(true, true);
            }
        }

        /// <summary>
        /// Ricarica le fatture emesse e ricevute, ciascuna solo se le impostazioni la gestiscono
        /// </summary>
        public void Populate(bool bEmesse, bool bRicevute)
        {
            List<QFatturaElettronica> emesse = null;
            List<QFatturaElettronica> ricevute = null;
            Exception ex = null;
            // Each list is requested only when both the caller asks for it and the config manages
            // it; AskToContinue lets the helper pose yes/no questions while it works.
            bool bOk = RunWithWaitDialog(progress => QFEMDocumentsHelper.Populate(qFEMConfig, bEmesse && qFEMConfig.GestEmesse, bRicevute && qFEMConfig.GestRicevute,
                AskToContinue, progress, out emesse, out ricevute, out ex));
            // The list is replaced whenever the caller asked for it, even if the config disabled
            // it, with whatever the helper left in the out parameter.
            if (bEmesse)
                FattureEmesse = emesse;
            if (bRicevute)
                FattureRicevute = ricevute;
            if (!bOk)
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Errore nello scaricamento");
        }

        private void Send()
        {
            List<string> sent = null;
            Exception ex = null;
            // After sending, only issued invoices are reloaded, since sending changes those files
            // and not the received ones.
            bool bOk = RunWithWaitDialog(progress => QFEMDocumentsHelper.SendFatture(qFEMConfig, progress, out sent, out ex));
            MessageBox.Show(Window.GetWindow(this), "Fatture inviate: " + sent.Count + (bOk ? "" : "\n" + ex.Message), "Invio");
            Populate(true, false);
        }

        /// <summary>
        /// work runs synchronously inside the try and receives a callback that pushes each progress
        /// report into the dialog.
        /// </summary>
        private bool RunWithWaitDialog(Func<Action<QProgressInfo>, bool> work)
        {
            QWaitDialog qWaitDialog = new QWaitDialog { Owner = Window.GetWindow(this), Info = new QProgressInfo { Index = 0, Description = "" } };
            qWaitDialog.Show();
            try
            {
                return work(info => qWaitDialog.Info = info);
            }
            finally
            {
                // Index -100 is the value that closes the wait window; setting it in finally
                // closes the window even when work throws.
                qWaitDialog.Info = new QProgressInfo { Index = -100, Description = "" };
            }
        }

        private bool AskToContinue(string sMessage)
        {
            return MessageBox.Show(Window.GetWindow(this), sMessage, "Avviso", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        private void ApplyConfig(QFEMConfig qFEMConfigNew)
        {
            qFEMConfig = qFEMConfigNew;
            DesDitta = qFEMConfig.DesDitta;
            PIVA = qFEMConfig.PIVA;
            if (ConfigChanged != null)
                ConfigChanged(qFEMConfig);
        }

        private void Fatture_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as-cast yields null when the selection is cleared, so SelectedFattura then
            // becomes null.
            SelectedFattura = ((ListView)sender).SelectedItem as QFatturaElettronica;
        }

        private void Aggiorna_Click(object sender, RoutedEventArgs e)
        {
            Populate(true, true);
        }

        private void Invia_Click(object sender, RoutedEventArgs e)
        {
            Send();
        }

        private void Impostazioni_Click(object sender, RoutedEventArgs e)
        {
            OpenSettings(true);
        }

        private void Informazioni_Click(object sender, RoutedEventArgs e)
        {
            new QAboutDialog { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string name)
        {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion PropertyChanged
    }
}

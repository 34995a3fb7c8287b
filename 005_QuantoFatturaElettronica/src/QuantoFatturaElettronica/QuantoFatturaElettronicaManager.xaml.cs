/*
 * Wraps the qfemView control declared in its XAML and combines that view's DesDitta and PIVA
 * values into one InfoInTitle string for the hosting window. The constructor binds DesDitta and
 * PIVA to the view, and a change to either rebuilds InfoInTitle. Init hands the application's
 * window handle to the view, then loads the configuration and either fills the view or opens its
 * settings. When the view reports a configuration change, the selected skin and its font size are
 * applied application-wide.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Velnetec.QFEM.General.Common;
using Velnetec.Lib.General;
using DevExpress.Xpf.Core;

namespace QuantoFatturaElettronica
{
    /// <summary>
    /// Logica di interazione per QuantoFatturaElettronicaManager.xaml
    /// </summary>
    public partial class QuantoFatturaElettronicaManager : UserControl
    {
        #region DependecyProperties

        public static readonly DependencyProperty InfoInTitleProperty = DependencyProperty.Register("InfoInTitle", typeof(string), typeof(QuantoFatturaElettronicaManager), new FrameworkPropertyMetadata(InfoInTitle_PropertyChanged));
        private static void InfoInTitle_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
        }
        public string InfoInTitle
        {
            get
            {
                return (string)GetValue(InfoInTitleProperty);
            }
            set
            {
                SetValue(InfoInTitleProperty, value);
            }
        }

        public static readonly DependencyProperty DesDittaProperty = DependencyProperty.Register("DesDitta", typeof(string), typeof(QuantoFatturaElettronicaManager), new FrameworkPropertyMetadata(DesDitta_PropertyChanged));
        private static void DesDitta_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            QuantoFatturaElettronicaManager cCommon = dobj as QuantoFatturaElettronicaManager;
            if (cCommon != null)
                cCommon.RefreshInfoInTitle();
        }
        public string DesDitta
        {
            get
            {
                return (string)GetValue(DesDittaProperty);
            }
            set
            {
                SetValue(DesDittaProperty, value);
            }
        }

        public static readonly DependencyProperty PIVAProperty = DependencyProperty.Register("PIVA", typeof(string), typeof(QuantoFatturaElettronicaManager), new FrameworkPropertyMetadata(PIVA_PropertyChanged));
        private static void PIVA_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            QuantoFatturaElettronicaManager cCommon = dobj as QuantoFatturaElettronicaManager;
            if (cCommon != null)
                cCommon.RefreshInfoInTitle();
        }

        /// <summary>
        /// Gets/sets the VAT number string-property
        /// </summary>
        public string PIVA
        {
            get
            {
                return (string)GetValue(PIVAProperty);
            }
            set
            {
                SetValue(PIVAProperty, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public QuantoFatturaElettronicaManager()
        {
            InitializeComponent();

            // These bindings need qfemView, which exists only after InitializeComponent; each one
            // feeds the view's value into the matching property here, whose callback calls
            // RefreshInfoInTitle.
            Binding objDesDittaBinding = new Binding("DesDitta");
            objDesDittaBinding.Source = qfemView;
            BindingOperations.SetBinding(this, DesDittaProperty, objDesDittaBinding);

            Binding objPIVABinding = new Binding("PIVA");
            objPIVABinding.Source = qfemView;
            BindingOperations.SetBinding(this, PIVAProperty, objPIVABinding);
        }

        private void RefreshInfoInTitle()
        {
            // Assigned in two steps, so a bound host first sees the DesDitta text alone and then
            // the PIVA suffix; DesDitta "ABC" with PIVA "123" ends as "ABC (123)", and a blank
            // PIVA leaves just "ABC".
            InfoInTitle = DesDitta;
            if (!string.IsNullOrWhiteSpace(PIVA))
                InfoInTitle += " (" + PIVA + ")";
        }

        private bool LicenseDemoCheck()
        {
            return true;
        }

        /// <summary>
        /// Does initialization for QFEM control
        /// </summary>
        public void Init()
        {
            if (LicenseDemoCheck())
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // The handle is read from App.handleApplication, which MainWindow sets in
                // OnSourceInitialized, so Init relies on that step having run first.
                qfemView.SetQFEMHandle(((App)Application.Current).handleApplication);
                if (qfemView.LoadConfig())
                    qfemView.Populate(true, true);
                else
                {
                    // The wait cursor is cleared before the settings open so it does not stay busy
                    // while the user works in them.
                    Mouse.OverrideCursor = null;

                    qfemView.OpenSettings(true);
                }

                Mouse.OverrideCursor = null;
            }
        }

        #endregion
        #region Events

        private void qfemView_ConfigChanged(QFEMConfig qFEMConfigRef)
        {
            // With no skin selected, the first entry in Skins is chosen and written back into the
            // passed config, so later readers of that config see it as selected; with no skins at
            // all, nothing is applied.
            string sStylePath = null;

            //Is current skin null?
            if (qFEMConfigRef.SelectedSkin == null && qFEMConfigRef.Skins != null && qFEMConfigRef.Skins.Count > 0)
                //If so use the default one
                qFEMConfigRef.SelectedSkin = qFEMConfigRef.Skins[0];

            if (qFEMConfigRef.SelectedSkin != null)
                sStylePath = qFEMConfigRef.SelectedSkin.InternalPath;

            if (!string.IsNullOrWhiteSpace(sStylePath))
            {
                // The skin path is taken as a relative URI and passed to App.ApplySkin; the skin's
                // FontSize is then converted to double and stored as the application-wide
                // "fontSize" resource, but only when a skin path was present.
                Uri skinUri = new Uri(sStylePath, UriKind.Relative);
                ((App)Application.Current).ApplySkin(skinUri);

                if (qFEMConfigRef.SelectedSkin != null)
                    Application.Current.Resources["fontSize"] = System.Convert.ToDouble(qFEMConfigRef.SelectedSkin.FontSize);
            }
        }

        #endregion
    }
}

/*
 * Edits the application's configuration in a modal window that is its own binding source. The
 * constructor builds a new QFEMConfig from the one passed in, and all edits go to that instance,
 * QFEMConfigTmp. Password boxes are filled from it by hand, and their text is written back only by
 * the FTP test, the browse-command check or OK. Two relay commands open the FTP folder picker and
 * a local file picker, and both write their choice into QFEMConfigTmp. A handler on the config's
 * PropertyChanged keeps dependent flags consistent and refreshes IsPossibleOk; it is attached when
 * the config is assigned and removed when the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Velnetec.QFEM.Views.WPF
{
    using Velnetec.QFEM.General.Common;
    using Velnetec.Lib.General.WPF;

    public partial class QSettings : Window, INotifyPropertyChanged
    {
        #region Member Variable

        QFEMConfig qFEMConfigTmp = null;
        private List<string> sFTPMonthList;

        #endregion Member Variable

        #region Property

        /// <summary>
        /// Each assignment of a different instance subscribes QFEMConfigTmp_PropertyChanged to it;
        /// QSettings_Closed unsubscribes from whichever instance is current when the window closes.
        /// </summary>
        public QFEMConfig QFEMConfigTmp
        {
            get
            {
                return qFEMConfigTmp;
            }
            set
            {
                if (qFEMConfigTmp != value)
                {
                    qFEMConfigTmp = value;
                    RaisePropertyChanged("QFEMConfigTmp");
                    qFEMConfigTmp.PropertyChanged += new PropertyChangedEventHandler(QFEMConfigTmp_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// True when at least one of GestEmesse and GestRicevute is set. The setter ignores its
        /// value and only raises the change, so any assignment makes bindings re-read the getter;
        /// QFEMConfigTmp_PropertyChanged uses it that way.
        /// </summary>
        public bool IsPossibleOk
        {
            get { return (QFEMConfigTmp.GestEmesse || QFEMConfigTmp.GestRicevute); }
            set
            {
                RaisePropertyChanged("IsPossibleOk");
            }
        }

        public List<string> FTPMonthList
        {
            get { return sFTPMonthList; }
            private set
            {
                if (sFTPMonthList != value)
                {
                    sFTPMonthList = value;
                    RaisePropertyChanged("FTPMonthList");
                }
            }
        }


        #endregion Property

        public QSettings(QFEMConfig qFEMConfig)
        {
            InitializeComponent();
            this.DataContext = this;
            this.QFEMConfigTmp = new QFEMConfig(qFEMConfig);
            this.FTPMonthList = new List<string>();
            this.FTPMonthList.Add("");
            this.FTPMonthList.Add("1");
            this.FTPMonthList.Add("2");
            this.FTPMonthList.Add("3");
            this.FTPMonthList.Add("4");
            this.FTPMonthList.Add("5");
            this.FTPMonthList.Add("6");
            // PasswordBox.Password is not a dependency property and cannot be bound, so the three
            // password values are copied in here and copied back in Ok_Click.
            this.tbPassword.Password = this.QFEMConfigTmp.Password;
            this.tbFirmaPassword.Password = this.QFEMConfigTmp.FirmaPassword;
            this.tbDecifraPassword.Password = this.QFEMConfigTmp.DecifraPassword;
            this.CreateFtpBrowseCommand();
            this.CreateLocalFileBrowseCommand();
            DevExpress.Xpf.Core.ThemeManager.SetThemeName(this, "None");
            this.Closed += QSettings_Closed;
        }

        /// <summary>
        /// Accepts only if QFatturaElettronicaHelper.CreateQFEMFolders returns true for
        /// FolderRootQFEM, or if the user chooses to continue after seeing its error. On acceptance
        /// the password boxes are copied into the config and DialogResult true closes the dialog;
        /// otherwise the dialog stays open. An exception anywhere also leaves the dialog open, with
        /// no message shown.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Exception exc = null;
                bool bRetVal = QFatturaElettronicaHelper.CreateQFEMFolders(this.qFEMConfigTmp.FolderRootQFEM, out exc);
                if (!bRetVal)
                {
                    MessageBox.Show(exc.Message, "Errore");
                    if (MessageBox.Show("La struttura delle cartelle non è corretta.\nContinuare ugualmente?", "Attenzione", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        bRetVal = true;
                }
                if (bRetVal)
                {
                    this.QFEMConfigTmp.Password = tbPassword.Password;

                    this.QFEMConfigTmp.FirmaPassword = tbFirmaPassword.Password;

                    this.QFEMConfigTmp.DecifraPassword = tbDecifraPassword.Password;

                    this.DialogResult = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tests the connection, then checks each non-blank folder setting and reports all results
        /// in one message. Example: the connection succeeds, FolderFattReceiver exists and
        /// FolderFattSender is blank; the message is the success line, a blank line, then only the
        /// receiver-verified line.
        /// </summary>
        private void TestFTP_Click(object sender, RoutedEventArgs e)
        {
            string sMsg = "";
            // Copied first because the connection check receives only the config, so it must carry
            // the text typed in the box.
            this.QFEMConfigTmp.Password = tbPassword.Password;
            Mouse.OverrideCursor = Cursors.Wait;
            if (FTPHelper.CheckFTPConnect(this.QFEMConfigTmp))
            {
                sMsg = "I dati per la connessione FTP sono corretti.\n\n";
                if (!string.IsNullOrWhiteSpace(this.QFEMConfigTmp.FolderFattReceiver))
                {
                    if (FTPHelper.CheckFTPFolder(this.QFEMConfigTmp, this.QFEMConfigTmp.FolderFattReceiver))
                        sMsg += "Cartella FTP Ricezione Fatture verificata.\n";
                    else
                        sMsg += "Cartella FTP Ricezione Fatture errata o non esistente.\n";
                }
                if (!string.IsNullOrWhiteSpace(this.QFEMConfigTmp.FolderFattSender))
                {
                    if (FTPHelper.CheckFTPFolder(this.QFEMConfigTmp, this.QFEMConfigTmp.FolderFattSender))
                        sMsg += "Cartella FTP Invio Fatture verificata.\n";
                    else
                        sMsg += "Cartella FTP Invio Fatture errata o non esistente.\n";
                }
                // The notification folder is not checked for SdI's own FTP channel, which has no separate notification folder.
                if (!string.IsNullOrWhiteSpace(this.QFEMConfigTmp.FolderNotify) && this.QFEMConfigTmp.FTPType != QFTPType.SdI)
                {
                    if (FTPHelper.CheckFTPFolder(this.QFEMConfigTmp, this.QFEMConfigTmp.FolderNotify))
                        sMsg += "Cartella FTP Notifiche SdI verificata.\n";
                    else
                        sMsg += "Cartella FTP Notifiche SdI errata o non esistente.\n";
                }
                // This folder is checked only for one specific FTPType, the same one whose
                // radio-button preset also fills it.
                if (!string.IsNullOrWhiteSpace(this.QFEMConfigTmp.FolderNotifIntermed) && this.QFEMConfigTmp.FTPType == QFTPType.Digithera)
                {
                    if (FTPHelper.CheckFTPFolder(this.QFEMConfigTmp, this.QFEMConfigTmp.FolderNotifIntermed))
                        sMsg += "Cartella FTP Stati Elaborazione verificata.\n";
                    else
                        sMsg += "Cartella FTP Stati Elaborazione errata o non esistente.\n";
                }
            }
            else
            {
                sMsg = "Dati per la connessione FTP sono errati.\n";
            }
            Mouse.OverrideCursor = null;
            MessageBox.Show(sMsg, "Avviso");
        }

        private void Annulla_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Opens the folder browser at the current root when one is set; cancelling leaves
        /// FolderRootQFEM unchanged.
        /// </summary>
        private void SfogliaRootQuanto_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog fldBrowser = new System.Windows.Forms.FolderBrowserDialog())
            {               
                if (!string.IsNullOrWhiteSpace(this.qFEMConfigTmp.FolderRootQFEM))
                {
                    fldBrowser.SelectedPath = this.qFEMConfigTmp.FolderRootQFEM;
                }
                if (fldBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.qFEMConfigTmp.FolderRootQFEM = fldBrowser.SelectedPath;
                }
            }
        }

        /// <summary>
        /// On Yes, overwrites the FTP address, the SSL flag and all four folder paths with fixed
        /// preset values for this FTP type; on No the config is left as it is. The preset folder
        /// paths are full URIs on the same host as UriFTP.
        /// </summary>
        private void RadioButtonDigithera_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Inserire configurazione FTP Digithera di default?", "Avviso", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                this.QFEMConfigTmp.UriFTP = "ftp://ftp-connector.digithera.it";
                this.QFEMConfigTmp.UseSSL = true;
                this.QFEMConfigTmp.FolderFattSender = "ftp://ftp-connector.digithera.it/INPUT/SENDER/Input FATTURE/";
                this.QFEMConfigTmp.FolderFattReceiver = "ftp://ftp-connector.digithera.it/OUTPUT/RECEIVER/Output FATTURE B2B/";
                this.QFEMConfigTmp.FolderNotify = "ftp://ftp-connector.digithera.it/OUTPUT/SENDER/Output Notifiche SDI/";
                this.QFEMConfigTmp.FolderNotifIntermed = "ftp://ftp-connector.digithera.it/OUTPUT/SENDER/Output Stati elaborazione xml/";
            }
        }

        /// <summary>
        /// Clearing GestEmesse also clears AutoMoveToInviate, and clearing GestRicevute clears
        /// AutoMoveToRegistrate, so no auto-move flag stays set once its Gest flag is off. Any
        /// property change of a QFEMConfig then refreshes IsPossibleOk through its notifying
        /// setter.
        /// </summary>
        void QFEMConfigTmp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            QFEMConfig qFEMConfig = sender as QFEMConfig;
            if (qFEMConfig != null)
            {
                if (e.PropertyName == "GestEmesse")
                {
                    if (!qFEMConfig.GestEmesse)
                        qFEMConfig.AutoMoveToInviate = false;
                }
                if (e.PropertyName == "GestRicevute")
                {
                    if (!qFEMConfig.GestRicevute)
                        qFEMConfig.AutoMoveToRegistrate = false;
                }
                this.IsPossibleOk = false;
            }
        }

        void QSettings_Closed(object sender, EventArgs e)
        {
            this.qFEMConfigTmp.PropertyChanged -= QFEMConfigTmp_PropertyChanged;
        }

        #region FtpBrowseCommand

        public ICommand FtpBrowseCommand { get; set; }

        private void CreateFtpBrowseCommand()
        {
            FtpBrowseCommand = new RelayCommand<string>(FtpBrowseExecute, CanExecuteFtpBrowseCommand);
        }

        /// <summary>
        /// Enabled only when UseFTP is set and UriFTP, User and the typed password are all
        /// non-blank; sFolderId is not consulted. Each evaluation also copies the password box into
        /// the config, so QFtpBrowseDialog, which lists directories using the config, gets the
        /// current text.
        /// </summary>
        private bool CanExecuteFtpBrowseCommand(string sFolderId)
        {
            bool bRetVal = this.QFEMConfigTmp.UseFTP;
            if (string.IsNullOrWhiteSpace(this.qFEMConfigTmp.UriFTP))
                bRetVal = false;
            if (string.IsNullOrWhiteSpace(this.qFEMConfigTmp.User))
                bRetVal = false;
            this.QFEMConfigTmp.Password = tbPassword.Password;
            if (string.IsNullOrWhiteSpace(this.qFEMConfigTmp.Password))
                bRetVal = false;
            return bRetVal;
        }

        /// <summary>
        /// sFolderId ("FattSender", "FattReceiver", "FolderNotify" or "FolderNotifIntermed") tells
        /// the browse dialog which folder property to set. That dialog writes straight into
        /// QFEMConfigTmp, so its result is not read here. GetWindow(this) returns this window
        /// itself.
        /// </summary>
        public void FtpBrowseExecute(string sFolderId)
        {
            QFtpBrowseDialog qFtpBrowseDialog = new QFtpBrowseDialog(this.QFEMConfigTmp, sFolderId) {Owner = Window.GetWindow(this) };
            qFtpBrowseDialog.ShowDialog();
        }

        #endregion FtpBrowseCommand
        
        #region LocalFileBrowseCommand

        public ICommand LocalFileBrowseCommand { get; set; }

        private void CreateLocalFileBrowseCommand()
        {
            LocalFileBrowseCommand = new RelayCommand<string>(LocalFileBrowseExecute, CanExecuteLocalFileBrowseCommand);
        }

        /// <summary>
        /// Always enabled; the file id is checked only after a file is chosen.
        /// </summary>
        private bool CanExecuteLocalFileBrowseCommand(string sFileId)
        {
            return true;
        }

        /// <summary>
        /// Shows a file picker and stores the chosen path in the certificate property named by
        /// sFileId; cancelling, or an id other than the four handled, changes nothing.
        /// </summary>
        public void LocalFileBrowseExecute(string sFileId)
        {
            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (sFileId == "FirmaCert")
                    {
                        this.QFEMConfigTmp.FirmaCertFilePath = openFileDialog.FileName;
                    }
                    else if (sFileId == "CifraCert")
                    {
                        this.QFEMConfigTmp.CifraCertFilePath = openFileDialog.FileName;
                    }
                    else if (sFileId == "DecifraCert")
                    {
                        this.QFEMConfigTmp.DecifraCertFilePath = openFileDialog.FileName;
                    }
                    else if (sFileId == "VerificaCert")
                    {
                        this.QFEMConfigTmp.VerificaCertFilePath = openFileDialog.FileName;
                    }
                }
            }
        }

        #endregion LocalFileBrowseCommand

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

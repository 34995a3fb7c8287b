/*
 * Holds the program settings as bindable properties and keeps them in an XML file under the user's
 * application data folder. Every public setter goes through Set, which stores the value and raises
 * PropertyChanged only on a real change. Save, Load and the copy constructor all walk the same
 * reflected list from SavedProperties. The file gets one element per property, written as
 * invariant-culture text, and properties whose names end in "Password" pass through
 * ManageStringHelper in both directions. The selected skin is stored separately by its Id and
 * restored by matching that Id against Skins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Velnetec.Lib.General;

namespace Velnetec.QFEM.General.Common
{
    /// <summary>
    /// Impostazioni del programma, salvate in un file XML sotto i dati applicazione dell'utente.
    /// Le password sono salvate trasformate con ManageStringHelper.
    /// </summary>
    public class QFEMConfig : INotifyPropertyChanged
    {
        private string sUriFTP;
        private string sUser;
        private string sPassword;
        private bool bUseSSL;
        private bool bUseFTP;
        private QFTPType ftpType;
        /// <summary>
        /// Starts as "" so FTPMonthLimit is never null, and FTPLowerLimitDate is null (no limit)
        /// until a month count is set.
        /// </summary>
        private string sFTPMonthLimit = "";
        private string sFolderFattSender;
        private string sFolderFattReceiver;
        private string sFolderNotify;
        private string sFolderNotifIntermed;
        private string sFolderRootQFEM;
        private bool bGestEmesse;
        private bool bGestRicevute;
        private bool bAutoMoveToInviate;
        private bool bAutoMoveToRegistrate;
        private string sFirmaPassword;
        private string sDecifraPassword;
        private string sFirmaCertFilePath;
        private string sCifraCertFilePath;
        private string sDecifraCertFilePath;
        private string sVerificaCertFilePath;
        private string sDesDitta;
        private string sPIVA;
        private QSkinInfo selectedSkin;

        /// <summary>Il file delle impostazioni</summary>
        public static string ConfigFilePath
        {
            // Rebuilt on every read. Save creates the parent folder before writing, and Load
            // checks that the file exists first.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuantoFatturaElettronica", "QFEMConfig.xml"); }
        }

        public string UriFTP { get { return sUriFTP; } set { Set(ref sUriFTP, value, "UriFTP"); } }
        public string User { get { return sUser; } set { Set(ref sUser, value, "User"); } }
        public string Password { get { return sPassword; } set { Set(ref sPassword, value, "Password"); } }
        public bool UseSSL { get { return bUseSSL; } set { Set(ref bUseSSL, value, "UseSSL"); } }
        public bool UseFTP { get { return bUseFTP; } set { Set(ref bUseFTP, value, "UseFTP"); } }
        public QFTPType FTPType
        {
            get { return ftpType; }
            // IsFTPTypeSdI is computed from FTPType, so bindings to it are notified here, and only
            // when Set reports an actual change.
            set { if (Set(ref ftpType, value, "FTPType")) RaisePropertyChanged("IsFTPTypeSdI"); }
        }
        /// <summary>
        /// Has no setter, so CanWrite is false and SavedProperties leaves it out of the file and
        /// out of copies.
        /// </summary>
        public bool IsFTPTypeSdI { get { return FTPType == QFTPType.SdI; } }
        /// <summary>
        /// Quanti mesi indietro scaricare dall'FTP: "" (tutto) oppure da "1" a "6"
        /// </summary>
        public string FTPMonthLimit
        {
            get { return sFTPMonthLimit; }
            // null is turned into "" before the comparison, so setting null over "" raises
            // nothing. A real change also notifies FTPLowerLimitDate, which is derived from this
            // value.
            set { if (Set(ref sFTPMonthLimit, value ?? "", "FTPMonthLimit")) RaisePropertyChanged("FTPLowerLimitDate"); }
        }
        /// <summary>
        /// La data dei file più vecchi da scaricare, null senza limite
        /// </summary>
        public DateTime? FTPLowerLimitDate
        {
            get
            {
                int nMonths;
                // With "3" the result is today minus three months; AddMonths clamps the day, so
                // from the 31st it can land on the 28th to the 30th. "", "0", negative or
                // non-numeric text all give null.
                if (int.TryParse(FTPMonthLimit, out nMonths) && nMonths > 0)
                    return DateTime.Today.AddMonths(-nMonths);
                return null;
            }
        }
        public string FolderFattSender { get { return sFolderFattSender; } set { Set(ref sFolderFattSender, value, "FolderFattSender"); } }
        public string FolderFattReceiver { get { return sFolderFattReceiver; } set { Set(ref sFolderFattReceiver, value, "FolderFattReceiver"); } }
        public string FolderNotify { get { return sFolderNotify; } set { Set(ref sFolderNotify, value, "FolderNotify"); } }
        public string FolderNotifIntermed { get { return sFolderNotifIntermed; } set { Set(ref sFolderNotifIntermed, value, "FolderNotifIntermed"); } }
        public string FolderRootQFEM { get { return sFolderRootQFEM; } set { Set(ref sFolderRootQFEM, value, "FolderRootQFEM"); } }
        public bool GestEmesse { get { return bGestEmesse; } set { Set(ref bGestEmesse, value, "GestEmesse"); } }
        public bool GestRicevute { get { return bGestRicevute; } set { Set(ref bGestRicevute, value, "GestRicevute"); } }
        public bool AutoMoveToInviate { get { return bAutoMoveToInviate; } set { Set(ref bAutoMoveToInviate, value, "AutoMoveToInviate"); } }
        public bool AutoMoveToRegistrate { get { return bAutoMoveToRegistrate; } set { Set(ref bAutoMoveToRegistrate, value, "AutoMoveToRegistrate"); } }
        public string FirmaPassword { get { return sFirmaPassword; } set { Set(ref sFirmaPassword, value, "FirmaPassword"); } }
        public string DecifraPassword { get { return sDecifraPassword; } set { Set(ref sDecifraPassword, value, "DecifraPassword"); } }
        public string FirmaCertFilePath { get { return sFirmaCertFilePath; } set { Set(ref sFirmaCertFilePath, value, "FirmaCertFilePath"); } }
        public string CifraCertFilePath { get { return sCifraCertFilePath; } set { Set(ref sCifraCertFilePath, value, "CifraCertFilePath"); } }
        public string DecifraCertFilePath { get { return sDecifraCertFilePath; } set { Set(ref sDecifraCertFilePath, value, "DecifraCertFilePath"); } }
        public string VerificaCertFilePath { get { return sVerificaCertFilePath; } set { Set(ref sVerificaCertFilePath, value, "VerificaCertFilePath"); } }
        /// <summary>Ragione sociale e partita IVA della ditta, mostrate nel titolo</summary>
        public string DesDitta { get { return sDesDitta; } set { Set(ref sDesDitta, value, "DesDitta"); } }
        public string PIVA { get { return sPIVA; } set { Set(ref sPIVA, value, "PIVA"); } }
        /// <summary>Le skin del programma; la prima è quella di default</summary>
        public List<QSkinInfo> Skins { get; private set; }
        /// <summary>
        /// Skins is not in the file. Its setter is private, so GetSetMethod returns null, and Save
        /// writes only the Id of this skin.
        /// </summary>
        public QSkinInfo SelectedSkin { get { return selectedSkin; } set { Set(ref selectedSkin, value, "SelectedSkin"); } }

        public QFEMConfig()
        {
            // Every instance starts with this single built-in skin. Load does not extend the list,
            // so a saved Id can only match skins present here.
            Skins = new List<QSkinInfo> { new QSkinInfo("Default", "Standard", "Skins/Default.xaml", false) };
        }

        /// <summary>
        /// Copia di tutte le impostazioni; le skin sono le stesse istanze
        /// </summary>
        public QFEMConfig(QFEMConfig qFEMConfig) : this()
        {
            // A null source leaves the defaults from this(): the built-in skin list and no
            // selected skin.
            if (qFEMConfig != null)
            {
                // The copy goes through the public setters, so each value that differs from the
                // default raises PropertyChanged on the new instance. Passwords are copied as
                // plain values, with no transformation.
                foreach (PropertyInfo property in SavedProperties())
                    property.SetValue(this, property.GetValue(qFEMConfig));
                // A new list holding the same QSkinInfo instances, so adding or removing skins on
                // the copy does not change the source list.
                Skins = new List<QSkinInfo>(qFEMConfig.Skins);
                SelectedSkin = qFEMConfig.SelectedSkin;
            }
        }

        /// <summary>Le proprietà salvate nel file: tutte quelle semplici con get e set pubblici</summary>
        private static IEnumerable<PropertyInfo> SavedProperties()
        {
            // Public read-write properties except the skin one. Skins drops out by its null public
            // setter, and the computed IsFTPTypeSdI and FTPLowerLimitDate drop out by CanWrite. A
            // new public property with a setter is saved, loaded and copied automatically, so its
            // type must be one that Load can rebuild from invariant text.
            return typeof(QFEMConfig).GetProperties().Where(p => p.CanWrite && p.GetSetMethod() != null && p.PropertyType != typeof(QSkinInfo));
        }

        private static bool IsPasswordProperty(string sName)
        {
            // Matches FirmaPassword and DecifraPassword as well as Password. The match is
            // case-sensitive, so a new secret only gets transformed if its name ends exactly in
            // "Password".
            return sName.EndsWith("Password");
        }

        /// <summary>
        /// Salva le impostazioni nel file; false con l'eccezione se non riesce
        /// </summary>
        public bool Save(out Exception exception)
        {
            exception = null;
            try
            {
                XElement xConfig = new XElement("QFEMConfig");
                foreach (PropertyInfo property in SavedProperties())
                {
                    // Invariant culture writes bools as True/False and enums by member name, which
                    // is the form Load parses back. An unset value, such as a null folder, becomes
                    // "", so every saved property always gets an element.
                    string sValue = Convert.ToString(property.GetValue(this), System.Globalization.CultureInfo.InvariantCulture) ?? "";
                    if (IsPasswordProperty(property.Name))
                        sValue = ManageStringHelper.TransformStringAES(sValue, ManageStringHelper.StringComposed1);
                    xConfig.Add(new XElement(property.Name, sValue));
                }
                // Only the Id is written. An empty Id matches no skin on load, so SelectedSkin
                // comes back null.
                xConfig.Add(new XElement("SelectedSkin", SelectedSkin == null ? "" : SelectedSkin.Id));
                // Creates the settings folder on the first save; it does nothing if the folder
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
                xConfig.Save(ConfigFilePath);
            }
            catch (Exception ex)
            {
                // Failures are returned, not thrown. Any failure before xConfig.Save, for example
                // in the password transform, leaves the previous file untouched.
                exception = ex;
            }
            return exception == null;
        }

        /// <summary>
        /// Le impostazioni salvate, null se il file non c'è o non si legge
        /// </summary>
        public static QFEMConfig Load()
        {
            // Stays null when the file is missing, which is the same result as an unreadable file,
            // so callers cannot tell the two apart from the return value.
            QFEMConfig qFEMConfig = null;
            try
            {
                if (File.Exists(ConfigFilePath))
                {
                    XElement xConfig = XElement.Load(ConfigFilePath);
                    qFEMConfig = new QFEMConfig();
                    foreach (PropertyInfo property in SavedProperties())
                    {
                        XElement xValue = xConfig.Element(property.Name);
                        // A setting absent from the file keeps the constructor's default, so a
                        // file that lacks some elements still loads.
                        if (xValue == null)
                            continue;
                        string sValue = xValue.Value;
                        if (IsPasswordProperty(property.Name))
                            sValue = ManageStringHelper.ReTransformStringAES(sValue, ManageStringHelper.StringComposed1);
                        // Enums are parsed by member name, as Save wrote them. Other non-string
                        // types go through ChangeType with invariant culture, so "True" becomes
                        // true and "" for a bool throws. A Nullable property is converted to its
                        // underlying type.
                        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        object value = sValue;
                        if (type.IsEnum)
                            value = Enum.Parse(type, sValue);
                        else if (type != typeof(string))
                            value = Convert.ChangeType(sValue, type, System.Globalization.CultureInfo.InvariantCulture);
                        property.SetValue(qFEMConfig, value);
                    }
                    // Casting the element to string gives null when it is missing. Then no skin
                    // matches, and SelectedSkin stays null.
                    qFEMConfig.SelectedSkin = qFEMConfig.Skins.FirstOrDefault(x => x.Id == (string)xConfig.Element("SelectedSkin"));
                }
            }
            catch
            {
                // Any parse or transform error throws away the partly filled object, so callers
                // never receive half-loaded settings.
                qFEMConfig = null;
            }
            return qFEMConfig;
        }

        private bool Set<T>(ref T field, T value, string sName)
        {
            // Strings compare by value, and QSkinInfo compares by its own Equals. Returning false
            // lets callers such as FTPType skip dependent notifications when nothing changed.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(sName);
            return true;
        }

        #region INotifyPropertyChanged membres
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            // Copying the handler to a local first means a subscriber that detaches between the
            // null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion INotifyPropertyChanged membres
    }
}

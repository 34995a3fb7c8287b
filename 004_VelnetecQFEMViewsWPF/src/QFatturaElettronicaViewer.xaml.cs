/*
 * Shows electronic invoices through the transformed-XML base viewer. An invoice can be assigned
 * directly through the FatturaElettronica property, or the invoices can be parsed from
 * XmlFilePath. Either way, the code fills FattureElettroniche, the effective invoice and the
 * attachment names. The bFatturaSet flag lets OnXmlFilePathPropertyChanged skip re-parsing while
 * the property callback is the one changing the path. After every path change, the XSLT files are
 * listed from a folder chosen by the effective invoice's message type and version, and the first
 * one is selected. Opening or saving an attachment finds the invoice that lists it, decodes its
 * base64 content to a file, and reports the outcome through ShowErrorMessageIfNeeded.
 */
namespace Velnetec.QFEM.Views.WPF
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Shapes;
    using Velnetec.QFEM.General.Common;
    using Microsoft.Win32;

    public class QFatturaElettronicaViewer : QTransformedXMLViewer
    {
        /// <summary>
        /// itNeeds is true when the attempt failed. The open and save methods call this delegate
        /// after every attempt, including successful ones, in which case itNeeds is false.
        /// </summary>
        public delegate void ShowErrorMessageIfNeededDelegate(bool itNeeds, Exception exception, string title);

        public static readonly DependencyProperty FatturaElettronicaProperty = DependencyProperty.Register("FatturaElettronica",
            typeof(QFatturaElettronica),
            typeof(QFatturaElettronicaViewer),
            new FrameworkPropertyMetadata((dobj,e) => FatturaElettronica_PropertyChanged(dobj, e)));
        /// <summary>
        /// bFatturaSet is raised for the whole update, so the XmlFilePath assignment made here does
        /// not make OnXmlFilePathPropertyChanged reload the file.
        /// </summary>
        private static void FatturaElettronica_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            QFatturaElettronicaViewer v = dobj as QFatturaElettronicaViewer;
            v.bFatturaSet = true;
            QFatturaElettronica fe = e.NewValue as QFatturaElettronica;
            if (fe != null)
            {
                // Only this single invoice is listed. Unlike a file load, no further invoices
                // contained in the same file are read.
                v.FattureElettroniche.Clear();
                v.FattureElettroniche.Add(fe);

                // The effective invoice is set before XmlFilePath, so the XSLT lookup that runs on
                // the path change already sees the new invoice's type and version.
                v.FatturaElettronicaEff = fe;
                v.Attachments = fe.Allegati;
                v.XmlFilePath = fe.FileFullPath;
            }
            else
            {
                // A null value resets the viewer to no invoice, an empty attachment collection and
                // an empty path.
                v.FattureElettroniche.Clear();
                v.FatturaElettronicaEff = null;
                v.Attachments = new ObservableCollection<string>();
                v.XmlFilePath = "";
            }
            v.bFatturaSet = false;
        }

        public QFatturaElettronica FatturaElettronica
        {
            get { return (QFatturaElettronica)GetValue(FatturaElettronicaProperty); }
            set { SetValue(FatturaElettronicaProperty, value); }
        }
        
        /// <summary>
        /// The list is created once here, and its setter is private, so every later update clears
        /// and refills this same instance.
        /// </summary>
        public QFatturaElettronicaViewer()
        {
            FattureElettroniche = new List<QFatturaElettronica>();
        }
        
        private List<QFatturaElettronica> fattureElettroniche;
        public List<QFatturaElettronica> FattureElettroniche
        {
            get { return fattureElettroniche; }
            private set { fattureElettroniche = value; }
        }

        private QFatturaElettronica fatturaElettronicaEff;
        /// <summary>
        /// This is the invoice the XSLT folder lookup reads. The change notification is raised only
        /// when the new value differs by the != operator.
        /// </summary>
        public QFatturaElettronica FatturaElettronicaEff
        {
            get
            {
                return fatturaElettronicaEff;
            }
            set
            {
                if (fatturaElettronicaEff != value)
                {
                    fatturaElettronicaEff = value;
                    RaisePropertyChanged("FatturaElettronicaEff");
                }
            }
        }


        /// <summary>
        /// This flag is true only while FatturaElettronica_PropertyChanged is running, and
        /// OnXmlFilePathPropertyChanged checks it.
        /// </summary>
        private bool bFatturaSet;
        /// <summary>
        /// This delegate is optional, and when it is null the open and save results are not
        /// reported anywhere.
        /// </summary>
        public ShowErrorMessageIfNeededDelegate ShowErrorMessageIfNeeded { get; set; }

        /// <summary>
        /// The result is the path XSLTFolderPathRoot/XsltFolder/Versione, for example root R,
        /// folder F and version V give R\F\V. The method returns "" when there is no effective
        /// invoice, the version is blank, the type is Altro, no type info is found, or the folder
        /// does not exist.
        /// </summary>
        private string GetXSLTFolderPathFromTypeAndVersion()
        {
            string path = "";
            // Trova la folder XSLT con cui trasformare la fattura
            if (this.FatturaElettronicaEff != null &&
                !string.IsNullOrWhiteSpace(this.FatturaElettronicaEff.Versione) &&
                this.FatturaElettronicaEff.MessageType != QMessageType.Altro)
            {
                string xsltFolderPath = "";
                QMessageTypeInfo messageTypeInfo = QFatturaElettronicaHelper.GetMessageTypeInfo(this.FatturaElettronicaEff.MessageType);
                if (messageTypeInfo != null)
                {
                    // If XsltFolder is empty, Path.Combine returns the root itself, so the version
                    // is then appended directly to the root.
                    xsltFolderPath = System.IO.Path.Combine(QFatturaElettronicaHelper.XSLTFolderPathRoot, messageTypeInfo.XsltFolder);
                }

                if (!string.IsNullOrWhiteSpace(xsltFolderPath))
                {
                    xsltFolderPath = System.IO.Path.Combine(xsltFolderPath, this.FatturaElettronicaEff.Versione);
                    if (Directory.Exists(xsltFolderPath))
                    {
                        path = xsltFolderPath;
                    }
                }
            }
            return path;
        }
        /// <summary>
        /// The XSLT files of that folder are returned sorted by the default string comparer. A
        /// missing folder, or any exception while listing it, yields an empty list.
        /// </summary>
        private List<String> GetXSLTFilePathListFromTypeAndVersion()
        {
            List<String> path = new List<string>();

            string folderPath = GetXSLTFolderPathFromTypeAndVersion();

            if (!string.IsNullOrWhiteSpace(folderPath) && Directory.Exists(folderPath))
            {
                // Tutti i file xsl/xslt
                try
                {
                    // The trailing ? wildcard matches zero or one character, so both .xsl and
                    // .xslt files are found.
                    var fileArray = Directory.GetFiles(folderPath, "*.xsl?");
                    if (fileArray != null)
                    {
                        foreach (var file in fileArray)
                        {
                            path.Add(file);
                        }
                    }
                }
                catch
                {
                    path = new List<string>();
                }
            }

            return path.OrderBy(x => x).ToList();
        }

        /// <summary>
        /// The first file in sorted order becomes the selection, or "" when no file was found.
        /// </summary>
        private void GetXSLTFilePathListAndSelect()
        {
            XsltFilePathList = GetXSLTFilePathListFromTypeAndVersion();
            if (XsltFilePathList.Count > 0)
            {
                XsltSelectedFilePath = XsltFilePathList[0];
            }
            else
            {
                XsltSelectedFilePath = "";
            }
        }
        
        /// <summary>
        /// The method returns true after writing the decoded attachment to destinationFileFullPath,
        /// replacing any existing file. It returns false and sets exception when the name is blank,
        /// the invoice is null, GetAttachment returns empty content, or lookup, base64 decoding or
        /// writing throws.
        /// </summary>
        private bool SaveAttachmentToFile(QFatturaElettronica fatturaRef, string nomeAttachment, string destinationFileFullPath, out Exception exception)
        {
            exception = null;

            bool bReturn = true;

            if (string.IsNullOrWhiteSpace(nomeAttachment) || fatturaRef == null)
            {
                bReturn = false;
                exception = new Exception("Allegato non trovato.");
            }
            if (bReturn) {
                try
                {
                    string sAttachment = fatturaRef.GetAttachment(nomeAttachment, this.XmlFilePath);
                    if (!string.IsNullOrEmpty(sAttachment)) {
                        byte[] content = Convert.FromBase64String(sAttachment);
                        File.WriteAllBytes(destinationFileFullPath, content);
                    }
                    else
                    {
                        bReturn = false;
                        exception = new Exception("Allegato non trovato.");
                    }
                }
                catch (Exception x)
                {
                    bReturn = false;
                    exception = x;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// The attachment is written into the temp folder under its file-name part and then passed
        /// to Process.Start. Any failure is reported through the delegate.
        /// </summary>
        protected override void OpenAttachment(string nomeAttachment)
        {
            bool bOpenned = true;
            Exception ex = null;

            if (!string.IsNullOrWhiteSpace(nomeAttachment))
            {
                QFatturaElettronica fatturaRef = null;
                // The loop does not stop at the first match, so if several invoices list the same
                // name, the last one wins.
                foreach (var f in this.FattureElettroniche)
                {
                    if (f.Allegati != null)
                    {
                        // FirstOrDefault returns the matching name or null, and since the name was
                        // checked as non-blank, a non-blank result means it is listed.
                        if (!string.IsNullOrWhiteSpace(f.Allegati.FirstOrDefault(x => x == nomeAttachment)))
                        {
                            fatturaRef = f;
                        }
                    }
                }
                if (fatturaRef != null)
                {
                    
                    try
                    {
                        string tempFolder = System.IO.Path.GetFullPath(System.IO.Path.GetTempPath());
                        string fileName = System.IO.Path.GetFileName(nomeAttachment);
                        string destinationFilename = string.IsNullOrWhiteSpace(fileName) ? "" : System.IO.Path.GetFullPath(System.IO.Path.Combine(tempFolder, fileName));

                        // The resolved folder must equal the temp folder, compared
                        // case-insensitively with trailing separators removed. For example, the
                        // name ".." survives GetFileName, but its full path resolves to the temp
                        // folder's parent, so it is rejected as not found.
                        if (string.IsNullOrWhiteSpace(destinationFilename) ||
                            !string.Equals(System.IO.Path.GetDirectoryName(destinationFilename).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar),
                                tempFolder.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar),
                                StringComparison.OrdinalIgnoreCase))
                        {
                            bOpenned = false;
                            ex = new Exception("Allegato non trovato.");
                        }
                        else if (SaveAttachmentToFile(fatturaRef, nomeAttachment, destinationFilename, out ex))
                        {
                            System.Diagnostics.Process.Start(destinationFilename);
                        }
                        else
                        {
                            bOpenned = false;
                        }
                    }
                    catch (Exception x)
                    {
                        bOpenned = false;
                        ex = x;
                    }
                }
                else
                {
                    bOpenned = false;
                    ex = new Exception("Allegato non trovato.");
                }
            }
            else
            {
                bOpenned = false;
                ex = new Exception("Allegato non trovato.");
            }

            // The delegate is called on success too, with itNeeds false.
            if (ShowErrorMessageIfNeeded != null)
            {
                ShowErrorMessageIfNeeded(!bOpenned, ex, "Errore apertura allegati");
            }
            
        }
        /// <summary>
        /// The owning invoice is looked up in the same way as in OpenAttachment, and a save dialog
        /// suggests the attachment name. If the user cancels, bSaved stays true and ex stays null,
        /// so the delegate receives itNeeds false.
        /// </summary>
        protected override void SaveAttachment(string nomeAttachment)
        {
            bool bSaved = true;
            Exception ex = null;

            if (!string.IsNullOrWhiteSpace(nomeAttachment))
            {
                QFatturaElettronica fatturaRef = null;
                foreach (var f in this.FattureElettroniche)
                {
                    if (f.Allegati != null)
                    {
                        if (!string.IsNullOrWhiteSpace(f.Allegati.FirstOrDefault(x => x == nomeAttachment)))
                        {
                            fatturaRef = f;
                        }
                    }
                }
                if (fatturaRef != null)
                {
                    try
                    {
                        SaveFileDialog sfd = new SaveFileDialog();
                        sfd.Title = "Salva allegato";
                        sfd.FileName = nomeAttachment;
                        bool? bDlgResult = sfd.ShowDialog();
                        if (bDlgResult.HasValue && bDlgResult.Value)
                        {
                            bSaved = SaveAttachmentToFile(fatturaRef, nomeAttachment, sfd.FileName, out ex);
                        }
                    }
                    catch (Exception x)
                    {
                        bSaved = false;
                        ex = x;
                    }
                }
                else
                {
                    bSaved = false;
                    ex = new Exception("Allegato non trovato.");
                }
            }
            else
            {
                bSaved = false;
                ex = new Exception("Allegato non trovato.");
            }
            
            if (ShowErrorMessageIfNeeded != null)
            {
                ShowErrorMessageIfNeeded(!bSaved, ex, "Errore nel salvataggio allegati");
            }
        }

        /// <summary>
        /// When the path change does not come from the FatturaElettronica callback, the file is
        /// parsed again. The base handler and the XSLT reselection run in both cases, after the
        /// effective invoice has been updated.
        /// </summary>
        protected override void OnXmlFilePathPropertyChanged(string sFilePath)
        {
            if (!this.bFatturaSet)
            {
                this.FattureElettroniche.Clear();

                QFatturaElettronica fe = new QFatturaElettronica();
                if (fe.LoadXml(sFilePath))
                {
                    this.FattureElettroniche.Add(fe);
                    // Index 0 is the invoice already loaded, so for NumeroFattureInFile 3 the
                    // indexes 1 and 2 are loaded here, and any index that fails to load is
                    // skipped.
                    for (int i = 1; i < fe.NumeroFattureInFile; i++)
                    {
                        QFatturaElettronica fe2 = new QFatturaElettronica();
                        if (fe2.LoadXml(sFilePath, i))
                        {
                            this.FattureElettroniche.Add(fe2);
                        }
                    }

                    // The first invoice of the file becomes the effective one, and the attachment
                    // names of all invoices are merged in order, with duplicates kept.
                    this.FatturaElettronicaEff = this.FattureElettroniche[0];
                    this.Attachments = new ObservableCollection<string>();
                    foreach (var fattura in this.FattureElettroniche)
                    {
                        foreach (var allegato in fattura.Allegati)
                        {
                            this.Attachments.Add(allegato);
                        }
                    }
                }
                else
                {
                    // If the first load fails, the list stays empty, there is no effective invoice
                    // and the attachments are cleared.
                    this.FatturaElettronicaEff = null;
                    this.Attachments = new ObservableCollection<string>();
                }
            }
            base.OnXmlFilePathPropertyChanged(sFilePath);
            // This runs last so that the folder lookup uses the effective invoice that was just
            // chosen.
            GetXSLTFilePathListAndSelect();
        }
    }
}

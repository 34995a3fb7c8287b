/*
 * Reads the files of electronic invoicing and classifies them. GetXmlStringFromFile turns a file,
 * plain or wrapped in a signed .p7m envelope, into XML text. GetMessageType names the document
 * from its root element and namespace. GetMessageTypeInfo maps that type to a static table that
 * gives the schema owner, the XSLT folder, and the invoice status the message implies for B2B and
 * PA invoices. Smaller helpers read a version from a namespace, convert timestamps to UTC, and
 * create the working subfolders named by the constants.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Velnetec.QFEM.General.Common
{
    /// <summary>
    /// Lettura dei file della fatturazione elettronica: contenuto XML, tipo di messaggio, versioni, cartelle
    /// </summary>
    public static class QFatturaElettronicaHelper
    {
        /// <summary>Sottocartelle di lavoro sotto FolderRootQFEM</summary>
        public const string FolderRicevute = "Ricevute";
        public const string FolderNotifiche = "Notifiche";
        public const string FolderNotificheIntermed = "NotificheIntermed";
        public const string FolderDaInviare = "DaInviare";
        public const string FolderInviate = "Inviate";
        /// <summary>
        /// CreateQFEMFolders creates exactly these six under the root. Renaming one changes where
        /// files are looked for, but existing folders with the old name are not moved.
        /// </summary>
        public const string FolderLog = "Log";

        /// <summary>
        /// Compared exactly with the root namespace in GetMessageType. An SdI message root in any
        /// other namespace therefore falls through to Altro even when its name is known.
        /// </summary>
        private const string NamespaceMessaggiSdI = "http://www.fatturapa.gov.it/sdi/messaggi/v1.0";

        /// <summary>Messaggi SdI riconosciuti dal nome dell'elemento radice</summary>
        private static readonly Dictionary<string, QMessageType> sdiRootNames = new Dictionary<string, QMessageType>
        {
            { "RicevutaConsegna", QMessageType.MessaggioConsegna },
            { "NotificaScarto", QMessageType.MessaggioScarto },
            { "NotificaMancataConsegna", QMessageType.MessaggioMancataConsegna },
            { "FileMetadati", QMessageType.MessaggioMetadati },
            { "AttestazioneTrasmissioneFattura", QMessageType.MessaggioAttestazioneTrasmissione },
            { "NotificaDecorrenzaTermini", QMessageType.MessaggioDecorrenzaTermini },
            { "NotificaEsito", QMessageType.MessaggioEsitoCedente },
            { "NotificaEsitoCommittente", QMessageType.MessaggioEsitoCommittente },
            { "ScartoEsitoCommittente", QMessageType.MessaggioScartoCommittente }
        };

        /// <summary>Messaggi propri del programma, senza namespace</summary>
        private static readonly Dictionary<string, QMessageType> qfemRootNames = new Dictionary<string, QMessageType>
        {
            { "InviatoQFEM", QMessageType.MessaggioInviatoQFEM },
            { "NoteQFEM", QMessageType.MessaggioNoteQFEM },
            { "ChiusoQFEM", QMessageType.MessaggioChiusoQFEM },
            { "ScartoQFEM", QMessageType.MessaggioScartoQFEM }
        };

        /// <summary>
        /// Every type GetMessageType can return, except Altro, has one entry here: 2 invoice types,
        /// 9 SdI, 4 intermediary and 4 QFEM messages. The two status columns can differ:
        /// MessaggioConsegna gives Concluso for B2B but Attesa for PA, and
        /// MessaggioDecorrenzaTermini affects only PA.
        /// </summary>
        private static readonly Dictionary<QMessageType, QMessageTypeInfo> messageTypeInfos = new Dictionary<QMessageType, QMessageTypeInfo>
        {
            { QMessageType.Fattura, Info(QMessageSchemaOwner.SdI, "Fattura", QFatturaStatus.Ininfluente, QFatturaStatus.Ininfluente, false) },
            { QMessageType.FatturaSemplificata, Info(QMessageSchemaOwner.SdI, "FatturaSemplificata", QFatturaStatus.Ininfluente, QFatturaStatus.Ininfluente, false) },
            { QMessageType.MessaggioConsegna, Info(QMessageSchemaOwner.SdI, "MessaggiSdI", QFatturaStatus.Concluso, QFatturaStatus.Attesa, false) },
            { QMessageType.MessaggioScarto, Info(QMessageSchemaOwner.SdI, "MessaggiSdI", QFatturaStatus.Scarto, QFatturaStatus.Scarto, false) },
            { QMessageType.MessaggioMancataConsegna, Info(QMessageSchemaOwner.SdI, "MessaggiSdI", QFatturaStatus.MancataConsegna, QFatturaStatus.MancataConsegna, false) },
            { QMessageType.MessaggioMetadati, Info(QMessageSchemaOwner.SdI, "MessaggiSdI", QFatturaStatus.Ininfluente, QFatturaStatus.Ininfluente, false) },
            { QMessageType.MessaggioAttestazioneTrasmissione, Info(QMessageSchemaOwner.SdI, "MessaggiSdI", QFatturaStatus.Concluso, QFatturaStatus.Concluso, false) },
            { QMessageType.MessaggioDecorrenzaTermini, Info(QMessageSchemaOwner.SdI, "MessaggiSdI", QFatturaStatus.Ininfluente, QFatturaStatus.Concluso, false) },
            { QMessageType.MessaggioEsitoCedente, Info(QMessageSchemaOwner.SdI, "MessaggiSdI", QFatturaStatus.Ininfluente, QFatturaStatus.Controllare, false) },
            { QMessageType.MessaggioEsitoCommittente, Info(QMessageSchemaOwner.SdI, "MessaggiSdI", QFatturaStatus.Ininfluente, QFatturaStatus.Ininfluente, false) },
            { QMessageType.MessaggioScartoCommittente, Info(QMessageSchemaOwner.SdI, "MessaggiSdI", QFatturaStatus.Ininfluente, QFatturaStatus.Controllare, false) },
            { QMessageType.MessaggioScartoIntermed, Info(QMessageSchemaOwner.Digithera, "MessaggiIntermed", QFatturaStatus.Scarto, QFatturaStatus.Scarto, false) },
            { QMessageType.MessaggioFirmaIntermed, Info(QMessageSchemaOwner.Digithera, "MessaggiIntermed", QFatturaStatus.Attesa, QFatturaStatus.Attesa, false) },
            { QMessageType.MessaggioInviatoIntermed, Info(QMessageSchemaOwner.Digithera, "MessaggiIntermed", QFatturaStatus.Attesa, QFatturaStatus.Attesa, false) },
            { QMessageType.MessaggioAltroIntermed, Info(QMessageSchemaOwner.Digithera, "MessaggiIntermed", QFatturaStatus.Controllare, QFatturaStatus.Controllare, false) },
            { QMessageType.MessaggioInviatoQFEM, Info(QMessageSchemaOwner.QFEM, "MessaggiQFEM", QFatturaStatus.Attesa, QFatturaStatus.Attesa, false) },
            { QMessageType.MessaggioNoteQFEM, Info(QMessageSchemaOwner.QFEM, "MessaggiQFEM", QFatturaStatus.Ininfluente, QFatturaStatus.Ininfluente, false) },
            { QMessageType.MessaggioChiusoQFEM, Info(QMessageSchemaOwner.QFEM, "MessaggiQFEM", QFatturaStatus.Concluso, QFatturaStatus.Concluso, true) },
            { QMessageType.MessaggioScartoQFEM, Info(QMessageSchemaOwner.QFEM, "MessaggiQFEM", QFatturaStatus.Scarto, QFatturaStatus.Scarto, true) }
        };

        /// <summary>
        /// One flag sets both AlwaysSetStatusB2B and AlwaysSetStatusPA. In the table only
        /// MessaggioChiusoQFEM and MessaggioScartoQFEM pass true.
        /// </summary>
        private static QMessageTypeInfo Info(QMessageSchemaOwner owner, string sXsltFolder, QFatturaStatus statusB2B, QFatturaStatus statusPA, bool bAlwaysSetStatus)
        {
            return new QMessageTypeInfo { Owner = owner, XsltFolder = sXsltFolder, FatturaStatusB2B = statusB2B, FatturaStatusPA = statusPA, AlwaysSetStatusB2B = bAlwaysSetStatus, AlwaysSetStatusPA = bAlwaysSetStatus };
        }

        /// <summary>
        /// La cartella XSLT accanto al programma: XSLT\XsltFolder\Versione\*.xsl
        /// </summary>
        public static string XSLTFolderPathRoot
        {
            // Built from BaseDirectory, the program's folder, so the path does not depend on the
            // current working directory.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XSLT"); }
        }

        /// <summary>
        /// Il testo XML del file. Un .p7m è una busta firmata (DER, o lo stesso in Base64) il cui contenuto è l'XML.
        /// Restituisce "" se il file non c'è o non si legge.
        /// </summary>
        public static string GetXmlStringFromFile(string sFilePath)
        {
            // Stays "" on every failure, for example bad Base64, an envelope that does not decode,
            // or an unreadable file. This is the same result as a missing path.
            string s = "";
            try
            {
                if (!String.IsNullOrWhiteSpace(sFilePath) && File.Exists(sFilePath))
                {
                    byte[] content = File.ReadAllBytes(sFilePath);
                    // The extension check ignores case, so .P7M is unwrapped too. Any other
                    // extension is decoded directly as XML bytes.
                    if (Path.GetExtension(sFilePath).ToLower() == ".p7m")
                    {
                        // DER comincia con SEQUENCE (0x30), altrimenti è Base64
                        if (content.Length > 0 && content[0] != 0x30)
                            content = Convert.FromBase64String(Encoding.ASCII.GetString(content));
                        SignedCms signedCms = new SignedCms();
                        // Decode parses the CMS envelope, and ContentInfo.Content is the enclosed
                        // bytes. These replace the file bytes before text decoding.
                        signedCms.Decode(content);
                        content = signedCms.ContentInfo.Content;
                    }
                    s = BytesToXmlString(content);
                }
            }
            catch
            {
                s = "";
            }
            return s;
        }

        /// <summary>
        /// Decodifica il testo con la codifica che l'XML dichiara (UTF-8 se non la dichiara)
        /// </summary>
        private static string BytesToXmlString(byte[] content)
        {
            // UTF-8 without BOM is the fallback when the bytes cannot be read as XML or the reader
            // reports no encoding.
            Encoding encoding = new UTF8Encoding(false);
            try
            {
                using (XmlTextReader reader = new XmlTextReader(new MemoryStream(content)))
                {
                    // DtdProcessing.Ignore lets a document with a DOCTYPE be read without an
                    // exception. Reading one node is enough for the reader to settle the encoding
                    // from the BOM or the declaration.
                    reader.DtdProcessing = DtdProcessing.Ignore;
                    reader.Read();
                    encoding = reader.Encoding ?? encoding;
                }
            }
            catch { }
            // GetString keeps a BOM as a leading U+FEFF character. Trimming it makes the text
            // start at the XML itself.
            return encoding.GetString(content).TrimStart('\uFEFF');
        }

        /// <summary>
        /// Il tipo di messaggio dall'elemento radice e dal suo namespace; Altro se non è riconosciuto
        /// </summary>
        public static QMessageType GetMessageType(XDocument xDoc, out XNamespace xRootNamespace, out XElement xRootElement)
        {
            // Stays Altro when the document has no root or no rule below matches.
            QMessageType messageType = QMessageType.Altro;
            xRootElement = xDoc.Root;
            xRootNamespace = GetRootNamespaceFromXML(xDoc);
            if (xRootElement != null)
            {
                string sRootName = xRootElement.Name.LocalName;
                // Invoices are matched by local name only, so any namespace or schema version is
                // accepted.
                if (sRootName == "FatturaElettronica")
                    messageType = QMessageType.Fattura;
                else if (sRootName == "FatturaElettronicaSemplificata")
                    messageType = QMessageType.FatturaSemplificata;
                else if (xRootNamespace == NamespaceMessaggiSdI && sdiRootNames.ContainsKey(sRootName))
                    messageType = sdiRootNames[sRootName];
                else if (xRootNamespace == XNamespace.None && qfemRootNames.ContainsKey(sRootName))
                    messageType = qfemRootNames[sRootName];
                else if (xRootNamespace == XNamespace.None && sRootName == "statoElaborazione")
                {
                    // Stato di elaborazione dell'intermediario: il tipo è nell'elemento stato
                    XElement xStato = xRootElement.Element("stato");
                    // The value is trimmed and upper-cased, so " firmato " gives
                    // MessaggioFirmaIntermed. A missing stato, an empty one, or any other text
                    // gives MessaggioAltroIntermed.
                    switch (xStato == null ? "" : xStato.Value.Trim().ToUpper())
                    {
                        case "SCARTATO":
                            messageType = QMessageType.MessaggioScartoIntermed;
                            break;
                        case "FIRMATO":
                            messageType = QMessageType.MessaggioFirmaIntermed;
                            break;
                        case "INVIATO":
                            messageType = QMessageType.MessaggioInviatoIntermed;
                            break;
                        default:
                            messageType = QMessageType.MessaggioAltroIntermed;
                            break;
                    }
                }
            }
            return messageType;
        }

        /// <summary>
        /// Le informazioni del tipo di messaggio, null per un tipo non riconosciuto
        /// </summary>
        public static QMessageTypeInfo GetMessageTypeInfo(QMessageType messageType)
        {
            QMessageTypeInfo info = null;
            // TryGetValue leaves info null on a miss, for example for Altro.
            messageTypeInfos.TryGetValue(messageType, out info);
            return info;
        }

        /// <summary>
        /// "http://www.fatturapa.gov.it/sdi/messaggi/v1.0" dà "1.0"; "" se il namespace non finisce con una versione
        /// </summary>
        public static string GetVersionFromNamespace(XNamespace xNamespace)
        {
            // Worked example: a name ending "/messaggi/v1.0/" loses the trailing slash, its last
            // segment is "v1.0", and the result is "1.0". A name without '/' is taken whole,
            // because LastIndexOf gives -1 and the start becomes 0. "v" alone or "version" gives
            // "", since a digit must follow the v.
            string sName = xNamespace == null ? "" : xNamespace.NamespaceName.TrimEnd('/');
            string sLast = sName.Substring(sName.LastIndexOf('/') + 1);
            if (sLast.Length > 1 && (sLast[0] == 'v' || sLast[0] == 'V') && Char.IsDigit(sLast[1]))
                return sLast.Substring(1);
            return "";
        }

        public static XNamespace GetRootNamespaceFromXML(XDocument xDoc)
        {
            // A document without a root gives XNamespace.None, the same as a root with no
            // namespace.
            return xDoc.Root == null ? XNamespace.None : xDoc.Root.Name.Namespace;
        }

        /// <summary>
        /// Il timestamp dell'intermediario: millisecondi dal 1970-01-01 UTC, oppure una data e ora ISO 8601.
        /// Restituisce l'ora UTC, null se il testo non è una data.
        /// </summary>
        public static DateTime? TimestampToDateTime(string sTimestamp)
        {
            long nMilliseconds;
            DateTime d;
            // Whole-number text is read as milliseconds first, so "1000" is one second after
            // midnight, 1 January 1970, UTC. Only text that is not an integer is tried as a date.
            if (long.TryParse((sTimestamp ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out nMilliseconds))
                return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(nMilliseconds);
            // Text with an offset is converted to UTC, and text without one is taken as UTC
            // already. Either way the result has Kind Utc.
            if (DateTime.TryParse(sTimestamp, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out d))
                return d;
            return null;
        }

        /// <summary>
        /// Crea sotto la radice le cartelle in cui lavora il programma; false con l'eccezione se non riesce
        /// </summary>
        public static bool CreateQFEMFolders(string sFolderRoot, out Exception exception)
        {
            exception = null;
            try
            {
                // An empty or blank root is refused and reported as an ArgumentException through
                // the out parameter.
                if (String.IsNullOrWhiteSpace(sFolderRoot))
                    throw new ArgumentException("La cartella principale non è impostata.");
                // CreateDirectory does nothing for a folder that already exists, so calling this
                // again does no harm. A failure part-way leaves the folders created before it in
                // place.
                foreach (string sFolder in new string[] { FolderRicevute, FolderNotifiche, FolderNotificheIntermed, FolderDaInviare, FolderInviate, FolderLog })
                    Directory.CreateDirectory(Path.Combine(sFolderRoot, sFolder));
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            return exception == null;
        }
    }
}

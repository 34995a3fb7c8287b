using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Velnetec.QFEM.General.Common
{
    /// <summary>
    /// Il lavoro della vista principale: scarica dall'FTP e legge le fatture e le notifiche nelle cartelle locali,
    /// e invia le fatture in attesa. Le cartelle sono quelle di CreateQFEMFolders sotto FolderRootQFEM.
    /// </summary>
    public static class QFEMDocumentsHelper
    {
        /// <summary>
        /// Ricarica le fatture emesse (da inviare e inviate) e le ricevute, ciascuna con le sue notifiche.
        /// Con UseFTP scarica prima quello che manca. I file che non si leggono sono saltati e scritti nel log.
        /// Restituisce false con l'eccezione se un download non riesce; le liste sono comunque riempite.
        /// </summary>
        public static bool Populate(QFEMConfig qFEMConfig, bool bEmesse, bool bRicevute, Func<string, bool> showMessage, Action<QProgressInfo> progress,
            out List<QFatturaElettronica> fattureEmesse, out List<QFatturaElettronica> fattureRicevute, out Exception exception)
        {
            exception = null;
            fattureEmesse = new List<QFatturaElettronica>();
            fattureRicevute = new List<QFatturaElettronica>();
            string sRoot = qFEMConfig.FolderRootQFEM;
            string sLogFile = InitLog(sRoot);

            if (qFEMConfig.UseFTP)
            {
                List<Tuple<string, string>> downloads = new List<Tuple<string, string>>();
                if (bRicevute)
                    downloads.Add(Tuple.Create(qFEMConfig.FolderFattReceiver, QFatturaElettronicaHelper.FolderRicevute));
                if (bEmesse)
                {
                    downloads.Add(Tuple.Create(qFEMConfig.FolderNotify, QFatturaElettronicaHelper.FolderNotifiche));
                    if (qFEMConfig.FTPType == QFTPType.Digithera)
                        downloads.Add(Tuple.Create(qFEMConfig.FolderNotifIntermed, QFatturaElettronicaHelper.FolderNotificheIntermed));
                }
                foreach (Tuple<string, string> download in downloads.Where(x => !String.IsNullOrWhiteSpace(x.Item1)))
                {
                    Report(progress, 10, "Scaricamento da " + download.Item1);
                    string sDestination = Path.Combine(sRoot, download.Item2);
                    List<QFatturaElettronica> local = ReadFolder(sDestination, true, null);
                    IEnumerable<string> downloaded;
                    Exception ex;
                    if (FTPHelper.DownloadNotDownloadedFiles(qFEMConfig, download.Item1, local, sDestination, false, false, out downloaded, out ex, showMessage))
                        WriteLog(sLogFile, "info", "Scaricati da " + download.Item1 + ": " + downloaded.Count() + " file");
                    else
                    {
                        exception = exception ?? ex;
                        WriteLog(sLogFile, "errore", ex == null ? download.Item1 : ex.Message);
                    }
                }
            }

            Report(progress, 50, "Lettura dei file");
            if (bEmesse)
            {
                fattureEmesse = ReadFolder(Path.Combine(sRoot, QFatturaElettronicaHelper.FolderDaInviare), false, sLogFile)
                    .Concat(ReadFolder(Path.Combine(sRoot, QFatturaElettronicaHelper.FolderInviate), false, sLogFile)).ToList();
                List<QFatturaElettronica> notifiche = ReadFolder(Path.Combine(sRoot, QFatturaElettronicaHelper.FolderNotifiche), false, sLogFile)
                    .Concat(ReadFolder(Path.Combine(sRoot, QFatturaElettronicaHelper.FolderNotificheIntermed), false, sLogFile)).ToList();
                fattureEmesse = HangNotifiche(fattureEmesse.Concat(notifiche));
            }
            if (bRicevute)
                fattureRicevute = HangNotifiche(ReadFolder(Path.Combine(sRoot, QFatturaElettronicaHelper.FolderRicevute), false, sLogFile));

            WriteLog(sLogFile, "info", "Fatture emesse: " + fattureEmesse.Count + ", ricevute: " + fattureRicevute.Count);
            Report(progress, 100, "Completato");
            return exception == null;
        }

        /// <summary>
        /// Invia all'FTP le fatture della cartella da inviare; con AutoMoveToInviate sposta ogni fattura inviata
        /// nella cartella delle inviate. Restituisce false con l'ultima eccezione se un invio non riesce.
        /// </summary>
        public static bool SendFatture(QFEMConfig qFEMConfig, Action<QProgressInfo> progress, out List<string> sentFiles, out Exception exception)
        {
            exception = null;
            sentFiles = new List<string>();
            string sRoot = qFEMConfig.FolderRootQFEM;
            string sLogFile = InitLog(sRoot);
            string[] files = new string[0];
            try
            {
                if (!qFEMConfig.UseFTP)
                    throw new Exception("L'invio richiede la connessione FTP.");
                files = Directory.GetFiles(Path.Combine(sRoot, QFatturaElettronicaHelper.FolderDaInviare)).OrderBy(x => x).ToArray();
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            for (int i = 0; i < files.Length; i++)
            {
                Report(progress, i * 100 / files.Length, "Invio " + Path.GetFileName(files[i]));
                Exception ex;
                if (FTPHelper.PutFile(qFEMConfig, files[i], out ex))
                {
                    sentFiles.Add(Path.GetFileName(files[i]));
                    WriteLog(sLogFile, "info", "Inviato " + Path.GetFileName(files[i]));
                    try
                    {
                        if (qFEMConfig.AutoMoveToInviate)
                            File.Move(files[i], Path.Combine(sRoot, QFatturaElettronicaHelper.FolderInviate, Path.GetFileName(files[i])));
                    }
                    catch (Exception exMove)
                    {
                        ex = exMove;
                    }
                }
                if (ex != null)
                {
                    exception = ex;
                    WriteLog(sLogFile, "errore", Path.GetFileName(files[i]) + ": " + ex.Message);
                }
            }
            Report(progress, 100, "Completato");
            return exception == null;
        }

        /// <summary>
        /// Legge ogni file della cartella: di una fattura con più corpi un oggetto per corpo.
        /// Con bFileNameOnly legge solo i nomi, come serve per sapere che cosa è già scaricato.
        /// </summary>
        private static List<QFatturaElettronica> ReadFolder(string sFolder, bool bFileNameOnly, string sLogFile)
        {
            List<QFatturaElettronica> list = new List<QFatturaElettronica>();
            if (!Directory.Exists(sFolder))
                return list;
            foreach (string sFile in Directory.GetFiles(sFolder).OrderBy(x => x))
            {
                QFatturaElettronica fe = new QFatturaElettronica();
                if (fe.LoadXml(sFile, bFileNameOnly) || bFileNameOnly)
                {
                    list.Add(fe);
                    for (int i = 1; i < fe.NumeroFattureInFile; i++)
                        list.Add(new QFatturaElettronica(sFile, i));
                }
                else
                    WriteLog(sLogFile, "errore", "File non leggibile: " + sFile);
            }
            return list;
        }

        /// <summary>
        /// Appende ogni notifica alla fattura a cui si riferisce, per nome del file senza estensioni e involucri;
        /// restituisce le sole fatture
        /// </summary>
        private static List<QFatturaElettronica> HangNotifiche(IEnumerable<QFatturaElettronica> documents)
        {
            List<QFatturaElettronica> fatture = documents.Where(x => x.IsFattura).ToList();
            foreach (QFatturaElettronica notifica in documents.Where(x => x.IsNotifica))
            {
                string sKey = InvoiceKey(notifica.NomeFileFattura);
                foreach (QFatturaElettronica fattura in fatture.Where(x => String.Equals(InvoiceKey(x.FileName), sKey, StringComparison.OrdinalIgnoreCase)))
                    fattura.Notifiche.Add(notifica);
            }
            return fatture;
        }

        private static string InvoiceKey(string sFileName)
        {
            return Path.GetFileNameWithoutExtension(new QFileDaSdiFtpInfo(sFileName).InnerFileName);
        }

        private static string InitLog(string sRoot)
        {
            string sLogFile;
            Exception ex;
            LOGHelper.InitLogFile(null, Path.Combine(sRoot ?? "", QFatturaElettronicaHelper.FolderLog), out sLogFile, out ex);
            return sLogFile;
        }

        private static void WriteLog(string sLogFile, string sCode, string sMessage)
        {
            Exception ex;
            if (!String.IsNullOrEmpty(sLogFile))
                LOGHelper.WriteLogFile(sLogFile, sCode, sMessage, out ex);
        }

        private static void Report(Action<QProgressInfo> progress, int nIndex, string sDescription)
        {
            if (progress != null)
                progress(new QProgressInfo { Index = nIndex, Description = sDescription });
        }
    }
}

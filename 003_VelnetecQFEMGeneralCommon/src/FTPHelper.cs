/*
 * Lists, downloads and uploads invoice files over FTP with FtpWebRequest, taking the credentials,
 * SSL flag and folder URIs from QFEMConfig. DownloadNotDownloadedFiles is the main path: it lists
 * the remote folder through GetListFile, filtered by extension and optionally by listing date, and
 * skips names already recorded in the downloaded collections by way of IsFileAlreadyDownloaded.
 * When asked, it first re-checks recorded files against their remote content, then fetches each
 * remaining file through DownloadFile, which retries DownloadFileInner. Most calls count an
 * operation as successful only when reply code "226" appears in the status description ("257" for
 * directory creation). Failures are mostly reported as a false result with an out Exception.
 * GetListFile rethrows instead, and GetDirectoryListing lets exceptions through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Velnetec.QFEM.General.Common
{
    public static class FTPHelper
    {
        /// <summary>
        /// Builds the local name for a downloaded file: each uppercase A–Z letter is kept and
        /// followed by "A", each lowercase a–z letter is uppercased and followed by "Z", and every
        /// other character is copied as is. For example, "Ab1.xml" becomes "AABZ1.xml". Two names
        /// that differ only in letter case, such as "a.xml" and "A.xml", therefore map to different
        /// names ("AZ.xml" and "AA.xml").
        /// </summary>
        private static string RenameDownloadingFile(string sInput)
        {
            string sToReturn = "";

            // The loop stops before the extension, which is appended unchanged at the end; a name
            // with no extension is transformed in full because GetExtension then returns an empty
            // string.
            for (int i = 0; i < sInput.Length - Path.GetExtension(sInput).Length; i++)
            {
                if (sInput[i].CompareTo('@') > 0 && sInput[i].CompareTo('[') < 0)
                {
                    sToReturn += sInput[i].ToString() + "A";
                }
                else
                {
                    if (sInput[i].CompareTo('`') > 0 && sInput[i].CompareTo('{') < 0)
                    {
                        sToReturn += sInput[i].ToString().ToUpper() + "Z";
                    }
                    else
                    {
                        sToReturn += sInput[i].ToString();
                    }
                }
            }

            return sToReturn + Path.GetExtension(sInput);
        }

        /// <summary>
        /// Searches the collections in list order and stops at the first one that holds a match; a
        /// null list means nothing is downloaded.
        /// </summary>
        private static bool IsFileAlreadyDownloaded(QFEMConfig qFEMConfig, string sFileName, List<IEnumerable<QFatturaElettronica>> fattureDownloadedList, bool bCaseSensitive, out QFatturaElettronica fatturaFound)
        {
            bool bToReturn = false;
            fatturaFound = null;
            if (fattureDownloadedList != null)
            {
                foreach (IEnumerable<QFatturaElettronica> fattureDownloaded  in fattureDownloadedList)
                {
                    // In SdI mode the name is parsed by QFileDaSdiFtpInfo and matched on IdGroup
                    // for an inner zip or on FileName for an inner xml, and fatturaFound is left
                    // null. A caller that needs the found record, like the reset path in
                    // DownloadNotDownloadedFiles, therefore gets nothing back in this mode.
                    if (qFEMConfig.IsFTPTypeSdI)
                    {
                        QFileDaSdiFtpInfo fInfo = new QFileDaSdiFtpInfo(sFileName);
                        if (fInfo.IsInnerTypeZip)
                        {
                            bToReturn = fattureDownloaded.FirstOrDefault(x => x.IdGroup == Path.GetFileNameWithoutExtension(fInfo.InnerFileName)) != null;
                        }
                        if (fInfo.IsInnerTypeXml)
                        {
                            bToReturn = fattureDownloaded.FirstOrDefault(x => x.FileName == fInfo.InnerFileName) != null;
                        }
                    }
                    else
                    {
                        if (bCaseSensitive)
                        {
                            fatturaFound = fattureDownloaded.FirstOrDefault(x => x.FileName == sFileName);
                        }
                        else
                        {
                            // The case-insensitive match lowercases both names with the current
                            // culture before comparing.
                            fatturaFound = fattureDownloaded.FirstOrDefault(x => x.FileName.ToLower() == sFileName.ToLower());
                        }
                        bToReturn = fatturaFound != null;
                    }

                    if (bToReturn)
                    {
                        break;
                    }
                }
            }
            return bToReturn;
        }

        /// <summary>
        /// Makes one download attempt and writes the whole response stream to the destination,
        /// replacing any existing file there. The reply status is checked only after the copy, so a
        /// false result can still leave a written file behind.
        /// </summary>
        private static bool DownloadFileInner(QFEMConfig qFEMConfig, string sourceFileFullPath, string destinationFileFullPath, out Exception exception)
        {
            bool bToReturn = true;
            exception = null;

            FtpWebResponse response = null;
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(sourceFileFullPath);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.Credentials = new NetworkCredential(qFEMConfig.User, qFEMConfig.Password);
                request.EnableSsl = qFEMConfig.UseSSL;
                response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();

                BinaryReader br = new BinaryReader(responseStream);

                StreamReader sr = new StreamReader(responseStream);
                
                using (var fileStream = File.Create(destinationFileFullPath))
                {
                    responseStream.CopyTo(fileStream);
                }
                // Reply code 226 is the FTP "transfer complete" reply; any other status
                // description is treated as a failed download.
                if (response.StatusDescription.IndexOf("226") == -1)
                {

                    exception = new Exception("Errore download file: " + sourceFileFullPath + "." + Environment.NewLine + "Errore: " + response.StatusDescription);
                    bToReturn = false;
                }
                sr.Close();
                response.Close();

                
            }
            catch (Exception ex)
            {
                bToReturn = false;
                exception = ex;
            }
            finally
            {
                // closed here too when a step above throws, so the connection is freed
                if (response != null)
                    response.Close();
            }
            return bToReturn;
        }

        /// <summary>
        /// Upload overload that discards the error details and returns only the success flag.
        /// </summary>
        public static bool PutFile(QFEMConfig qFEMConfig, string FileName)
        {
            Exception ex = null;
            return PutFile(qFEMConfig, FileName, out ex);
        }

        /// <summary>
        /// Uploads to the sender folder under the local file name. The file's bytes are sent as they
        /// are on disk, so signed p7m files and any encoding arrive unchanged.
        /// </summary>
        public static bool PutFile(QFEMConfig qFEMConfig, string FileName, out Exception exception)
        {
            bool bToReturn = true;
            exception = null;
            

            FtpWebRequest request;
            try
            {
                // Only the file name part of the local path is used, so the remote name never
                // includes local directories.
                request = (FtpWebRequest)WebRequest.Create(qFEMConfig.FolderFattSender + "/" + Path.GetFileName(FileName));
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.UseBinary = true;
                request.EnableSsl = qFEMConfig.UseSSL;
                request.KeepAlive = true;
                request.Credentials = new NetworkCredential(qFEMConfig.User, qFEMConfig.Password);

                // The whole file is read into memory so that ContentLength can be set to its exact
                // byte count before the upload starts.
                byte[] binaryFile = File.ReadAllBytes(FileName);

                request.ContentLength = binaryFile.Length;


                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(binaryFile, 0, binaryFile.Length);
                }

                // The response is requested only after the request stream has been disposed,
                // because the upload is not finished until that stream is closed; the final reply
                // is then read from the server.
                using (FtpWebResponse ftpWebResponse = (FtpWebResponse)request.GetResponse())
                {
                    if (ftpWebResponse.StatusDescription.IndexOf("226") > -1)
                    {
                        
                    }
                    else
                    {
                        exception = new Exception("Errore nel caricamento FTP del file. Errore: " + ftpWebResponse.StatusDescription);
                        bToReturn = false;
                    }
                }

                
                
                
            }
            catch (Exception ex)
            {
                exception = ex;
                bToReturn = false;
                
            }

            return bToReturn;
        }

        /// <summary>
        /// Single-collection overload; it wraps the collection in a one-item list and delegates to
        /// the list version.
        /// </summary>
        public static bool DownloadNotDownloadedFiles(QFEMConfig qFEMConfig, string sourcePath, IEnumerable<QFatturaElettronica> fattureDownloadedList, string destinationPath, bool bFileRename, bool bResetDownloaded, out IEnumerable<string> filesToReturn, out Exception exception, Func<string, bool> showMessage)
        {
            return DownloadNotDownloadedFiles(qFEMConfig, sourcePath, new List<IEnumerable<QFatturaElettronica>>() { fattureDownloadedList }, destinationPath, bFileRename, bResetDownloaded, out filesToReturn, out exception, showMessage);
        }

        /// <summary>
        /// Returns true and the local names of the files it downloaded, which are the renamed forms
        /// when bFileRename is set. On the first failure it stops, returns false and hands back an
        /// empty list, even though files fetched before the failure stay in destinationPath. With
        /// bResetDownloaded, a file already on record is downloaded again when its recorded local
        /// copy is missing, or when that copy matches the remote content once tabs and line breaks
        /// are ignored.
        /// </summary>
        public static bool DownloadNotDownloadedFiles(QFEMConfig qFEMConfig, string sourcePath, List<IEnumerable<QFatturaElettronica>> fattureDownloadedList, string destinationPath, bool bFileRename, bool bResetDownloaded, out IEnumerable<string> filesToReturn, out Exception exception, Func<string, bool> showMessage)
        {
            bool bToReturn = true;
            List<string> sDownloadedList = new List<string>();
            exception = null;
            try
            {
                // Leggo tutti i file nel path sorgente dell'Ftp
                List<string> sListOfAllSourceFile;

                // With a lower limit date the detailed listing is used, so entries can be filtered
                // by their date; otherwise the plain name listing is used.
                if (qFEMConfig.FTPLowerLimitDate != null)
                {
                    // In the detailed listing, showMessage is asked whether to continue after any
                    // line that cannot be parsed.
                    sListOfAllSourceFile = GetListFile(qFEMConfig, sourcePath, new string[] { "xml", "p7m", "enc" }, qFEMConfig.FTPLowerLimitDate ?? new DateTime(1900, 01, 01), showMessage);
                }
                else
                {
                    sListOfAllSourceFile = GetListFile(qFEMConfig, sourcePath, new string[] { "xml", "p7m", "enc" });
                }

                // Creates the local destination folder if needed, before any file is written.
                if (!Directory.Exists(destinationPath))
                {
                    Directory.CreateDirectory(destinationPath);
                }

                foreach (string sSourceFileTrue in sListOfAllSourceFile)
                {
                    // Considero solo nomi di file semplici, senza percorso, che restano nella cartella di destinazione
                    if (String.IsNullOrWhiteSpace(sSourceFileTrue) || sSourceFileTrue != Path.GetFileName(sSourceFileTrue) || sSourceFileTrue == "." || sSourceFileTrue == "..")
                    {
                        continue;
                    }

                    string sNewFileName = String.Copy(sSourceFileTrue);
                    if (bFileRename)
                    {
                        // Nel nome nuovo del file ogni maiuscola è seguita da A e ogni minuscola è resa maiuscola e seguita da Z
                        sNewFileName = RenameDownloadingFile(sSourceFileTrue);
                    }

                    // Cerco il nome completo di percorso nell'Ftp
                    string sSourceFile = sourcePath + "/" + sSourceFileTrue;

                    // Nome completo della destinazione del file
                    string destinationFile = Path.Combine(destinationPath, sNewFileName);

                    // Verifico se tra i file già scaricati, il trovato esiste già
                    bool jump = false;
                    QFatturaElettronica fatturaFound = null;

                    if (bResetDownloaded)
                    {
                        // The comparison copy goes to the system temp folder under the original
                        // remote name, replacing any temp file with that name.
                        string tempDir = System.IO.Path.GetTempPath();
                        // This lookup is case-insensitive and uses the original remote name, while
                        // the check before the real download uses the possibly renamed name and is
                        // case-sensitive.
                        if (IsFileAlreadyDownloaded(qFEMConfig, sSourceFileTrue, fattureDownloadedList, false, out fatturaFound))
                        {
                            if (fatturaFound != null)
                            {
                                if (File.Exists(fatturaFound.FileFullPath))
                                {
                                    string sLastFileContent = "";
                                    if (DownloadFile(qFEMConfig, sSourceFile, Path.Combine(tempDir, sSourceFileTrue), out exception))
                                    {
                                        sLastFileContent = File.ReadAllText(Path.Combine(tempDir, sSourceFileTrue));
                                        // Tabs, carriage returns and line feeds are removed from
                                        // both texts so that differences in line endings or
                                        // indentation do not count as a change; spaces still
                                        // count.
                                        sLastFileContent = System.Text.RegularExpressions.Regex.Replace(sLastFileContent, @"\t|\n|\r", "");

                                        // Verifico se nella cartella scaricati c'è un file con lo stesso nome e lo preparo per il ri-download non potendo sovrascrivere
                                        if (System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(fatturaFound.FileFullPath), @"\t|\n|\r", "") == sLastFileContent)
                                        {
                                            // Il file è di fatto lo stesso. Considero non Scaricato ESEGUO IL RE-DOWNLOAD...
                                            File.Delete(fatturaFound.FileFullPath);
                                            // Setting jump forces the download further down, even
                                            // though the name is recorded as downloaded. The
                                            // matching local file is deleted first.
                                            jump = true;
                                        }
                                    }
                                    else
                                    {
                                        // A failed comparison download aborts the whole run,
                                        // exactly as a failed real download does.
                                        bToReturn = false;
                                        string sExceptionMessage = "Errore trasferimento file " + sSourceFile + " da FTP. ";
                                        if (exception != null)
                                        {
                                            sExceptionMessage += exception.Message;
                                        }
                                        exception = new Exception(sExceptionMessage);
                                        break;
                                    }
                                }
                                else
                                {
                                    // The file is on record but its local copy no longer exists,
                                    // so it is downloaded again.
                                    jump = true;
                                }
                                
                            }
                        }

                       
                    }

                    QFatturaElettronica fatturaFoundInner;
                    // A file is fetched when its local name is not on record (exact case) or when
                    // the reset logic set jump. A recorded file whose content changed is not
                    // re-fetched here, because jump stays false and the name is found.
                    if (!IsFileAlreadyDownloaded(qFEMConfig, sNewFileName, fattureDownloadedList, true, out fatturaFoundInner) || jump)
                    {
                        // DownloadFile already retries; reaching the else branch means every
                        // attempt failed.
                        if (DownloadFile(qFEMConfig, sSourceFile, Path.Combine(destinationPath, sNewFileName), out exception))
                        {
                            sDownloadedList.Add(sNewFileName);
                        }
                        else
                        {
                            bToReturn = false;
                            string sExceptionMessage = "Errore trasferimento file " + sSourceFile + " da FTP. ";
                            if (exception != null)
                            {
                                sExceptionMessage += exception.Message;
                            }
                            exception = new Exception(sExceptionMessage);
                            // Remaining files in the listing are not attempted after the first
                            // failure.
                            break;
                        }

                    }

                }
                
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the listing calls or by local folder creation end up here,
                // and the run is marked as failed.
                bToReturn = false;
                exception = ex;
            }

            if (!bToReturn)
            {
                // Callers never receive a partial list; the out list is either complete or empty.
                sDownloadedList = new List<string>();
            }

            filesToReturn = sDownloadedList;

            return bToReturn;
        }

        /// <summary>
        /// Tries once, then retries immediately up to five more times while the attempt fails, so
        /// at most six calls are made with no delay between them. The out exception holds the error
        /// from the last attempt.
        /// </summary>
        public static bool DownloadFile(QFEMConfig qFEMConfig, string sourceFileFullPath, string destinationFileFullPath, out Exception exception)
        {
            bool bToReturn = true;
            exception = null;
            int iRetryNumber = 0;
            bToReturn = DownloadFileInner(qFEMConfig, sourceFileFullPath, destinationFileFullPath, out exception);
            while (!bToReturn && iRetryNumber < 5)
            {
                bToReturn = DownloadFileInner(qFEMConfig, sourceFileFullPath, destinationFileFullPath, out exception);
                iRetryNumber++;
            }
            return bToReturn;
        }

        /// <summary>
        /// Lists names with NLST. Each line is cut after its last '\' or '/' and trimmed, and it is
        /// kept when its final extension matches one of the given extensions, ignoring case. For
        /// example, "xml" matches "a.XML", and "p7m" matches "a.xml.p7m". A reply other than 226
        /// yields an empty list, and exceptions are rethrown to the caller.
        /// </summary>
        public static List<string> GetListFile(QFEMConfig qFEMConfig, string sourceFolder, string[] extentionsToSearch)
        {
            List<string> foundFiles = new List<string>();
            FtpWebResponse response = null;
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(sourceFolder);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential(qFEMConfig.User, qFEMConfig.Password);
                request.EnableSsl = qFEMConfig.UseSSL;
                String line;
                response = (FtpWebResponse)request.GetResponse();
                StreamReader stream = new StreamReader(response.GetResponseStream());
                while ((line = stream.ReadLine()) != null)
                {
                    string[] tokens = line.Split('\\', '/');
                    string sExtension = Path.GetExtension(tokens[tokens.Count() - 1].Trim());
                    bool jump = false;
                    // A null extension array accepts every entry, including entries that have no
                    // extension.
                    if (extentionsToSearch == null)
                    {
                        jump = true;
                    }
                    else
                    {
                        foreach (string sExt in extentionsToSearch)
                        {
                            if (sExtension.ToUpper() == "." + sExt.ToUpper())
                            {
                                jump = true;
                                break;
                            }
                        }
                    }
                    if (jump)
                    {
                        foundFiles.Add(tokens[tokens.Count() - 1].Trim());
                    }
                }
                if (response.StatusDescription.IndexOf("226") == -1)
                {
                    foundFiles = new List<string>();
                }
                stream.Close();
                response.Close();
            }
            catch (Exception)
            {
                foundFiles = new List<string>();
                throw;
            }
            finally
            {
                // closed here too when a step above throws, so the connection is freed
                if (response != null)
                    response.Close();
            }
            return foundFiles;
        }

        /// <summary>
        /// Parses Unix-style LIST lines and keeps the files whose extension matches and whose
        /// listed date is on or after limitDate. A line that cannot be parsed is passed to
        /// showMessage with the error text: if it returns true the line is skipped, if it returns
        /// false the error is rethrown and the listing is aborted. A null showMessage throws from
        /// inside the catch and also aborts the listing.
        /// </summary>
        public static List<string> GetListFile(QFEMConfig qFEMConfig, string sourceFolder, string[] extentionsToSearch, DateTime limitDate, Func<string, bool> showMessage) 
        {
            List<string> foundFiles = new List<string>();
            FtpWebResponse response = null;
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(sourceFolder);
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                request.Credentials = new NetworkCredential(qFEMConfig.User, qFEMConfig.Password);
                request.EnableSsl = qFEMConfig.UseSSL;
                String line;
                response = (FtpWebResponse)request.GetResponse();
                StreamReader stream = new StreamReader(response.GetResponseStream());


                // The groups are permissions, link count, owner, group, size, date, and a name
                // that may contain spaces. The date is either "Mon day hh:mm" or "Mon day year".
                // Owner or group names containing characters other than letters, digits or
                // underscores do not match.
                var fileListRegex = new System.Text.RegularExpressions.Regex(@"^([\w-]+)\s+(\d+)\s+(\w+)\s+(\w+)\s+(\d+)\s+(\w+\s+\d+\s+\d+|\w+\s+\d+\s+\d+:\d+)\s+(.+)$");
                var provider = CultureInfo.GetCultureInfo("en-us");
                // These formats are applied after runs of whitespace in the date have been
                // collapsed to single spaces, so a padded single-digit day still fits the "d"
                // formats.
                string[] dateFileTimeFormats = new string[] { "MMM dd HH:mm", "MMM dd H:mm", "MMM d HH:mm", "MMM d H:mm" };
                string[] dateYearFormats = new string[] { "MMM dd yyyy", "MMM d yyyy" }; 

                while ((line = stream.ReadLine()) != null)
                {
                    try
                    {
                        // The "total N" summary line that starts many LIST outputs is skipped,
                        // whatever its letter case.
                        if (line.ToUpper().IndexOf("TOTAL") == 0)
                        {
                            continue;
                        }

                        // Looks like file details of some kind. Parse the details:
                        var contentLine = line;
                        var match = fileListRegex.Match(contentLine);

                        string fileAccessProps = match.Groups[1].Value;  // not used
                        // When the regex does not match, every group is empty, so this parse
                        // throws and the line goes to the catch below. This covers DOS-style
                        // listing lines too.
                        int fileUknownValue = Int32.Parse(match.Groups[2].Value, provider); // not used
                        string fileOwner = match.Groups[3].Value;        // not used
                        string fileGroup = match.Groups[4].Value;        // not used
                        long fileSize = Int64.Parse(match.Groups[5].Value, provider);
                        DateTime fileDateAndTime;
                        string dStr = System.Text.RegularExpressions.Regex.Replace(match.Groups[6].Value, "\\s+", " ");
                        // Entries that show a time of day carry no year, so ParseExact fills in
                        // the current year; an entry from late last year can then appear to be in
                        // the future.
                        if (dStr.IndexOf(':') >= 0)   // If it's got a colon, the entry shows the time of day
                            fileDateAndTime = DateTime.ParseExact(dStr,
                                dateFileTimeFormats, provider, DateTimeStyles.None);
                        else   // otherwise it shows the year, with no hour/minute when the file was uploaded
                            fileDateAndTime = DateTime.ParseExact(dStr,
                                dateYearFormats, provider, DateTimeStyles.None);
                        string fileName = match.Groups[7].Value;   // finally, our filename!

                        string sExtension = Path.GetExtension(fileName.Trim());
                        bool jump = false;
                        if (extentionsToSearch == null)
                        {
                            jump = true;
                        }
                        else
                        {
                            foreach (string sExt in extentionsToSearch)
                            {
                                if (sExtension.ToUpper() == "." + sExt.ToUpper())
                                {
                                    jump = true;
                                    break;
                                }
                            }
                        }
                        // Both conditions must hold; an entry whose name matches but is older than
                        // limitDate is dropped.
                        if (jump && fileDateAndTime >= limitDate)
                        {
                            foundFiles.Add(fileName.Trim());
                        }

                    }
                    catch (Exception ex)
                    {
                        if (!showMessage("La riga: " + line + " restituita dall'FTP \nha generato il seguente errore: " + ex.Message + "\nContinuare?"))
                        {
                            throw;
                        }
                    }
                    
                }
                if (response.StatusDescription.IndexOf("226") == -1)
                {
                    foundFiles = new List<string>();
                }
                stream.Close();
                response.Close();
            }
            catch (Exception)
            {
                foundFiles = new List<string>();
                throw;
            }
            finally
            {
                // closed here too when a step above throws, so the connection is freed
                if (response != null)
                    response.Close();
            }
            return foundFiles;
        }

        
        /// <summary>
        /// Returns each trimmed NLST line for the given URI without enabling SSL. Any error or a
        /// reply other than 226 gives an empty list rather than an exception.
        /// </summary>
        public static List<string> GetListDirectory(string URI, string sUser, string sPassword)
        {
            List<string> foundDir = new List<string>();
            FtpWebResponse response = null;
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(URI);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential(sUser, sPassword);
                String line;
                response = (FtpWebResponse)request.GetResponse();
                StreamReader stream = new StreamReader(response.GetResponseStream());
                while ((line = stream.ReadLine()) != null)
                {
                    foundDir.Add(line.Trim());
                }
                if (response.StatusDescription.IndexOf("226") == -1)
                {
                    foundDir = new List<string>();
                }
                stream.Close();
                response.Close();
            }
            catch (Exception)
            {
                foundDir = new List<string>();
            }
            finally
            {
                // closed here too when a step above throws, so the connection is freed
                if (response != null)
                    response.Close();
            }
            return foundDir;
        }

        /// <summary>
        /// Uses the detailed listing, so each returned string is a whole detail row (permissions,
        /// size, date, name) rather than a bare name. Errors give an empty list.
        /// </summary>
        public static List<string> GetListDirectory(QFEMConfig qFEMConfig)
        {
            List<string> foundDir = new List<string>();
            FtpWebResponse response = null;
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(qFEMConfig.UriFTP);
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                request.EnableSsl = qFEMConfig.UseSSL;
                request.Credentials = new NetworkCredential(qFEMConfig.User, qFEMConfig.Password);
                String line;
                response = (FtpWebResponse)request.GetResponse();
                StreamReader stream = new StreamReader(response.GetResponseStream());
                while ((line = stream.ReadLine()) != null)
                {
                    foundDir.Add(line.Trim());
                }
                if (response.StatusDescription.IndexOf("226") == -1)
                {
                    foundDir = new List<string>();
                }
                stream.Close();
                response.Close();
            }
            catch (Exception)
            {
                foundDir = new List<string>();
            }
            finally
            {
                // closed here too when a step above throws, so the connection is freed
                if (response != null)
                    response.Close();
            }
            return foundDir;
        }

        /// <summary>
        /// Returns true only when the reply contains "257", the FTP "created" code. Any exception,
        /// such as a server refusal raised as a WebException, gives false.
        /// </summary>
        public static bool MakeDirectory(string folderTocreate, string URI, string User, string Pass)
        {
            bool bResult = true;

            try
            {
                WebRequest request = WebRequest.Create(URI + "/" + folderTocreate);
                request.Method = WebRequestMethods.Ftp.MakeDirectory; ;
                request.Credentials = new NetworkCredential(User, Pass);
                using (var resp = (FtpWebResponse)request.GetResponse())
                {
                    if (resp.StatusDescription.IndexOf("257") == -1)
                    {
                        bResult = false;
                    }
                };
            }
            catch (Exception)
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Reads the whole detailed listing of the folder and returns true only for a 226 reply; a
        /// missing folder or a refused login surfaces as an exception and gives false.
        /// </summary>
        public static bool CheckFTPFolder(QFEMConfig qFEMConfig, string sFolder)
        {
            bool bResult = true;

            FtpWebResponse response = null;
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(sFolder);
                request.EnableSsl = qFEMConfig.UseSSL;
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                request.Credentials = new NetworkCredential(qFEMConfig.User, qFEMConfig.Password);
                request.EnableSsl = qFEMConfig.UseSSL;

                response = (FtpWebResponse)request.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());

                reader.ReadToEnd();

                if (response.StatusDescription.IndexOf("226") == -1)
                {
                    bResult = false;
                }
                reader.Close();
                response.Close();

                return bResult;
            }
            catch (Exception)
            {
                bResult = false;
            }
            finally
            {
                // closed here too when a step above throws, so the connection is freed
                if (response != null)
                    response.Close();
            }

            return bResult;
        }

        /// <summary>
        /// Same test as CheckFTPFolder, run against the configured root URI, so it checks both the
        /// login and the reachability of the root.
        /// </summary>
        public static bool CheckFTPConnect(QFEMConfig qFEMConfig)
        {
            bool bResult = true;

            FtpWebResponse response = null;
            try
            {
                var request = (FtpWebRequest)WebRequest.Create(qFEMConfig.UriFTP);
                request.EnableSsl = qFEMConfig.UseSSL;
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                request.Credentials = new NetworkCredential(qFEMConfig.User, qFEMConfig.Password);
                
                response = (FtpWebResponse)request.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());
                                                
                reader.ReadToEnd();

                if (response.StatusDescription.IndexOf("226") == -1)
                {

                    bResult = false;
                }
                reader.Close();
                response.Close();

                return bResult;
            }
            catch (Exception)
            {
                bResult = false;
            }
            finally
            {
                // closed here too when a step above throws, so the connection is freed
                if (response != null)
                    response.Close();
            }

            return bResult;
        }

        /// <summary>
        /// One parsed row of a Unix-style detailed listing. Dir holds the entry type character: "d"
        /// for a directory, "l" for a link, "-" for a file.
        /// </summary>
        public class FTPListDetail
        {
            public bool IsDirectory
            {
                // Only a "d" type, in any case, counts as a directory; links and files give false.
                get { return !String.IsNullOrWhiteSpace(Dir) && Dir.ToLower().Equals("d"); }
            }
            internal String Dir { get; set; }
            public String Permission { get; set; }
            public String Filecode { get; set; }
            public String Owner { get; set; }
            public String Group { get; set; }
            public String Name { get; set; }
            public String FullPath { get; set; }
        }

        /// <summary>
        /// Returns the parsed entries of the folder; size and date are matched but not stored.
        /// There is no catch, so network errors propagate. A URI that does not use the ftp scheme
        /// makes GetWebRequest return null, and the GetResponse call then throws.
        /// </summary>
        public static IEnumerable<FTPListDetail> GetDirectoryListing(QFEMConfig qFEMConfig, String rootUri)
        {
            String rootDirectory = rootUri;
            StringBuilder builder = new StringBuilder();

            using (WebResponse listResponse = GetWebRequest(qFEMConfig, WebRequestMethods.Ftp.ListDirectoryDetails, rootDirectory).GetResponse())
            using (StreamReader stream = new StreamReader(listResponse.GetResponseStream()))
            {
                String line = stream.ReadLine();
                while (line != null)
                {
                    builder.Append(line);
                    builder.Append("\n");
                    line = stream.ReadLine();
                }
                // An empty listing returns an empty list before any parsing.
                if (String.IsNullOrEmpty(builder.ToString())) { return new List<FTPListDetail>(); }

                // Remove the final "\n"
                builder.Remove(builder.ToString().LastIndexOf("\n"), 1);

                // Joining the lines with "\n" and then splitting on it yields the same lines, one
                // entry per listing line.
                String[] directoryRawDetails = builder.ToString().Split('\n');

                // The timeyear group accepts either a four-digit year or a time such as "10:30";
                // the file name is the rest of the line and may contain spaces.
                String expression = @"^(?<dir>[\-ld])(?<permission>[\-rwx]{9})\s+(?<filecode>\d+)\s+(?<owner>\w+)\s+(?<group>\w+)\s+(?<size>\d+)\s+(?<month>\w{3})\s+(?<day>\d{1,2})\s+(?<timeyear>[\d:]{4,5})\s+(?<filename>(.*))$";
                List<FTPListDetail> directoryList = new List<FTPListDetail>();
                foreach (String directoryEntry in directoryRawDetails)
                {
                    Match match = new System.Text.RegularExpressions.Regex(expression).Match(directoryEntry);
                    String dir = match.Groups["dir"].ToString();
                    String permission = match.Groups["permission"].ToString();
                    String filecode = match.Groups["filecode"].ToString();
                    String owner = match.Groups["owner"].ToString();
                    String group = match.Groups["group"].ToString();
                    String filename = match.Groups["filename"].ToString();

                    // A line that does not match, such as the "total N" summary line, is skipped.
                    if (match.Success && permission != "---------") // Directories seem to have no permissions
                        directoryList.Add(new FTPListDetail()
                        {
                            Dir = dir,
                            Filecode = filecode,
                            Group = group,
                            FullPath = rootDirectory + "/" + filename,
                            Name = filename,
                            Owner = owner,
                            Permission = permission
                        });
                }
                return directoryList;
            }
        }

        /// <summary>
        /// Builds a request with the configured credentials and SSL flag, or returns null when the
        /// scheme is not plain "ftp". Secure connections are enabled through EnableSsl, not through
        /// the URI scheme.
        /// </summary>
        private static FtpWebRequest GetWebRequest(QFEMConfig qFEMConfig, String method, String uri)
        {
            Uri _Uri = new Uri(uri);
            if (_Uri.Scheme != Uri.UriSchemeFtp)
            {
                return null;
            }
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(_Uri);
            request.Method = method;
            request.Credentials = new NetworkCredential(qFEMConfig.User, qFEMConfig.Password);
            request.EnableSsl = qFEMConfig.UseSSL;
            return request;
        }

        private static System.Text.RegularExpressions.Regex FtpListDirectoryDetailsRegex = new System.Text.RegularExpressions.Regex(@".*(?<month>(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec))\s*(?<day>[0-9]*)\s*(?<yearTime>([0-9]|:)*)\s*(?<fileName>.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
    }


}

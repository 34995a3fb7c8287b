/*
 * Creates text log files in a folder, appends "[CODE] message" lines to them, and finds the latest
 * one by file name. A generated name has the form year-month-day_HHmmss, then four-digit
 * milliseconds, then "_log.txt". Because every field is zero-padded and runs from the largest unit
 * to the smallest, sorting these names in descending order puts the newest file first.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Velnetec.QFEM.General.Common
{
    public class LOGHelper
    {
        public static bool InitLogFile(string logFileName, string sFolderPath, out string sFileFullPath, out Exception exception)
        {
            bool bToReturn = true;
            sFileFullPath = "";
            exception = null;
            try
            {
                if (!Directory.Exists(sFolderPath))
                {
                    Directory.CreateDirectory(sFolderPath);
                }
                DateTime now = DateTime.Now;
                if (String.IsNullOrWhiteSpace(logFileName))
                {
                    logFileName = now.Year + "-" + now.Month.ToString("00") + "-" + now.Day.ToString("00") + "_" + now.Hour.ToString("00") + now.Minute.ToString("00") + now.Second.ToString("00") + now.Millisecond.ToString("0000") + "_log.txt";
                }
                // The path is joined with a backslash. CreateText empties any existing file of
                // that name, and the writer is closed right away so that later appends can open
                // the file.
                File.CreateText(sFolderPath + "\\" + logFileName).Close();
                sFileFullPath = sFolderPath + "\\" + logFileName;
                
            }
            catch (Exception ex)
            {
                exception = ex;
                bToReturn = false;
            }
            return bToReturn;
        }

        /// <summary>
        /// Appends one "[CODE] message" line with the code uppercased. The file must already exist,
        /// because this method never creates it. A null code throws inside the try and is reported
        /// as a false result with a wrapped message.
        /// </summary>
        public static bool WriteLogFile(string sFileFullPath, string sCode, string sMessage, out Exception exception)
        {
            bool bToReturn = true;
            exception = null;
            try
            {
                if (!File.Exists(sFileFullPath))
                {
                    exception = new Exception("Errore aggiornamento file di log:\n file non trovato.");
                    bToReturn = false;
                }

                if (bToReturn)
                {
                    using (StreamWriter log = File.AppendText(sFileFullPath))
                    {
                        log.WriteLine("[" + sCode.ToUpper() +"] " + sMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                exception = new Exception("Errore aggiornamento file di log:\n" + ex.Message);
                bToReturn = false;
            }
            return bToReturn;
        }

        /// <summary>
        /// Picks the file whose name sorts last, whatever its name, so any other file in the folder
        /// competes with the log files. A missing or empty folder gives an empty string.
        /// </summary>
        public static string GetLastLogFilePath(string sFolderPath)
        {
            string sToReturn = "";
            try
            {
                DirectoryInfo di = new DirectoryInfo(sFolderPath);
                FileInfo fi = di.GetFiles().OrderByDescending(f => f.Name).FirstOrDefault();
                if (fi != null)
                {
                    sToReturn = fi.FullName;
                }
            }
            catch (Exception) { }
            return sToReturn;
        }

        public static bool CheckLastLogFile(string sFolderPath)
        {
            string sLastFileFullPath = "";
            return CheckLastLogFile(sFolderPath, out sLastFileFullPath);
        }

        /// <summary>
        /// CheckLogFile returns true for every path, so the result is always true; the useful
        /// output is sLastFileFullPath.
        /// </summary>
        public static bool CheckLastLogFile(string sFolderPath, out string sLastFileFullPath)
        {
            sLastFileFullPath = LOGHelper.GetLastLogFilePath(sFolderPath);
            return CheckLogFile(sLastFileFullPath);
        }

        /// <summary>
        /// Returns true for any input, including an empty path or a missing file.
        /// </summary>
        public static bool CheckLogFile(string sFileFullPath)
        {
            bool bToReturn = true;
            return bToReturn;
        }

        public static bool CheckExistsFile(string sFileFullPath)
        {
            return File.Exists(sFileFullPath);
        }
    }
}

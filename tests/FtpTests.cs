/*
 * Exercises FTPHelper and the FTP path of QFEMDocumentsHelper against an FTP server given by
 * QFEM_FTP_URI, whose root on disk is QFEM_FTP_ROOT. The constructor creates a per-test folder
 * holding Invio, Ricezione, Notifiche and Stati directly on that disk. Config points the four
 * channel folders at their FTP URIs, and Remote drops files in without going through FTP. Local
 * files live in a TempFolder that is also FolderRootQFEM. Each test then compares what the helpers
 * report, upload or download with the files on either side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velnetec.QFEM.General.Common;
using Xunit;

namespace QFEM.Tests
{
    /// <summary>
    /// FTPHelper against the FTP server that .ci/run starts on 127.0.0.1 (tests/ftp_server.py). Each test works in
    /// its own folder of the server, written straight into the server's root on disk.
    /// </summary>
    public class FtpTests : IDisposable
    {
        readonly string uri = Environment.GetEnvironmentVariable("QFEM_FTP_URI");
        /// <summary>
        /// Disk path of this test's folder on the server, used to set up and inspect remote files
        /// without FTP.
        /// </summary>
        readonly string remoteDisk;
        /// <summary>
        /// Folder name unique to each test instance, so tests never see each other's remote files.
        /// </summary>
        readonly string dir = "t" + Guid.NewGuid().ToString("N");
        readonly TempFolder local = new TempFolder();

        public FtpTests()
        {
            if (string.IsNullOrEmpty(uri))
                throw new InvalidOperationException("QFEM_FTP_URI is not set: start the test FTP server as .ci/run does.");
            // Path.Combine throws if QFEM_FTP_ROOT is unset, failing the test in the constructor.
            remoteDisk = Path.Combine(Environment.GetEnvironmentVariable("QFEM_FTP_ROOT"), dir);
            foreach (string folder in new[] { "Invio", "Ricezione", "Notifiche", "Stati" })
                Directory.CreateDirectory(Path.Combine(remoteDisk, folder));
        }

        /// <summary>
        /// Only the local folder is deleted here; the remote folder stays on the server's disk.
        /// </summary>
        public void Dispose() { local.Dispose(); }

        /// <summary>
        /// Builds the URI of a path inside this test's folder, e.g. Uri("Invio") gives QFEM_FTP_URI
        /// + "/t&lt;guid&gt;/Invio".
        /// </summary>
        string Uri(string path) { return uri + "/" + dir + "/" + path; }

        QFEMConfig Config()
        {
            // FTPType starts as the non-SdI type; only the last cases of
            // DownloadNotDownloadedFiles switch it to SdI.
            return new QFEMConfig
            {
                UriFTP = uri, User = Environment.GetEnvironmentVariable("QFEM_FTP_USER"), Password = Environment.GetEnvironmentVariable("QFEM_FTP_PASSWORD"),
                UseFTP = true, FTPType = QFTPType.Digithera, FolderRootQFEM = local.Path, GestEmesse = true, GestRicevute = true,
                FolderFattSender = Uri("Invio"), FolderFattReceiver = Uri("Ricezione"), FolderNotify = Uri("Notifiche"), FolderNotifIntermed = Uri("Stati")
            };
        }

        /// <summary>
        /// Returns the full disk path so a caller can also change the file's timestamps.
        /// </summary>
        string Remote(string path, string content)
        {
            string full = Path.Combine(remoteDisk, path);
            File.WriteAllText(full, content);
            return full;
        }

        [Fact]
        public void CheckFTPConnectAndFolder()
        {
            var config = Config();
            Assert.True(FTPHelper.CheckFTPConnect(config));
            Assert.True(FTPHelper.CheckFTPFolder(config, config.FolderFattReceiver));
            // A folder that was never created, a password other than the configured one, and a
            // port with no server must each give false rather than throw.
            Assert.False(FTPHelper.CheckFTPFolder(config, Uri("Manca")));
            config.Password = "sbagliata";
            Assert.False(FTPHelper.CheckFTPConnect(config));
            Assert.False(FTPHelper.CheckFTPFolder(Config(), "ftp://127.0.0.1:1/"));
        }

        [Fact]
        public void GetDirectoryListing_GivesTheFoldersForTheBrowseTree()
        {
            Remote("leggimi.txt", "x");
            var entries = FTPHelper.GetDirectoryListing(Config(), uri + "/" + dir).ToList();
            // The listing mixes folders and a file; only directory names are compared, sorted, so
            // the listing order does not matter.
            Assert.Equal(new[] { "Invio", "Notifiche", "Ricezione", "Stati" }, entries.Where(x => x.IsDirectory).Select(x => x.Name).OrderBy(x => x));
            // FullPath is the listed folder's URI plus the entry name, the same string Uri builds.
            Assert.Equal(Uri("Stati"), entries.Single(x => x.Name == "Stati").FullPath);
            Assert.False(entries.Single(x => x.Name == "leggimi.txt").IsDirectory);
        }

        [Fact]
        public void GetListFile_FiltersByExtensionAndDate()
        {
            Remote("Ricezione/a.xml", "a");
            Remote("Ricezione/b.XML.p7m", "b");
            Remote("Ricezione/c.txt", "c");
            // vecchia.xml is dated 2020, so the first call, with no date, keeps it and the third,
            // starting from 2023-01-01, drops it.
            File.SetLastWriteTime(Remote("Ricezione/vecchia.xml", "v"), new DateTime(2020, 1, 15, 10, 0, 0));
            var config = Config();
            // Extensions match regardless of case: b.XML.p7m is kept, c.txt is dropped, and null
            // extensions keep all four files.
            Assert.Equal(new[] { "a.xml", "b.XML.p7m", "vecchia.xml" }, FTPHelper.GetListFile(config, config.FolderFattReceiver, new[] { "xml", "p7m" }).OrderBy(x => x));
            Assert.Equal(4, FTPHelper.GetListFile(config, config.FolderFattReceiver, null).Count);
            Assert.Equal(new[] { "a.xml", "b.XML.p7m" },
                FTPHelper.GetListFile(config, config.FolderFattReceiver, new[] { "xml", "p7m" }, new DateTime(2023, 1, 1), m => false).OrderBy(x => x));
            // Listing a folder that does not exist throws, unlike CheckFTPFolder, which returns
            // false.
            Assert.ThrowsAny<Exception>(() => FTPHelper.GetListFile(config, Uri("Manca"), null));
        }

        [Fact]
        public void DownloadNotDownloadedFiles_TakesWhatIsNew()
        {
            var config = Config();
            string invoice = TestXml.Invoice("0000000", TestXml.Body("TD01", "1", "1.00"));
            Remote("Ricezione/IT1_001.xml", invoice);
            Remote("Ricezione/IT1_002.xml", invoice);
            string destination = Path.Combine(local.Path, "Ricevute");
            Directory.CreateDirectory(destination);
            // already represents an invoice loaded earlier from IT1_001.xml in the destination
            // folder, so the first call should fetch only IT1_002.xml.
            var already = new QFatturaElettronica(Path.Combine(destination, "IT1_001.xml"));
            already.LoadXml(local.Write("Ricevute/IT1_001.xml", invoice), true);

            // ex?.Message makes a failed assert show the helper's own error.
            Assert.True(FTPHelper.DownloadNotDownloadedFiles(config, config.FolderFattReceiver, new[] { already }, destination, false, false, out var files, out Exception ex, m => true), ex?.Message);
            Assert.Equal(new[] { "IT1_002.xml" }, files);
            Assert.Equal(invoice, File.ReadAllText(Path.Combine(destination, "IT1_002.xml")));

            // Renamed so that names differing only in case stay apart; the loaded invoices are matched by the new name
            Assert.True(FTPHelper.DownloadNotDownloadedFiles(config, config.FolderFattReceiver, new[] { already }, destination, true, false, out files, out ex, m => true));
            Assert.Equal(new[] { "IATA1_001.xml", "IATA1_002.xml" }, files.OrderBy(x => x));

            // With the reset, an unchanged file already downloaded is fetched again
            File.WriteAllText(already.FileFullPath, invoice.Replace("><", ">\r\n\t<"));
            Assert.True(FTPHelper.DownloadNotDownloadedFiles(config, config.FolderFattReceiver, new[] { already }, destination, false, true, out files, out ex, m => true));
            Assert.Equal(new[] { "IT1_001.xml", "IT1_002.xml" }, files.OrderBy(x => x));
            Assert.Equal(invoice, File.ReadAllText(already.FileFullPath));

            // On SdI's channel a signed file counts as downloaded when its inner name is among the loaded invoices
            config.FTPType = QFTPType.SdI;
            // A signed copy of IT1_001 appears on the server; the same channel must still deliver
            // IT1_002.xml.
            Remote("Ricezione/IT1_001.xml.p7m", invoice);
            Assert.True(FTPHelper.DownloadNotDownloadedFiles(config, config.FolderFattReceiver, new[] { already }, destination, false, false, out files, out ex, m => true));
            Assert.DoesNotContain("IT1_001.xml.p7m", files);
            Assert.Contains("IT1_002.xml", files);

            // On a folder that does not exist the helper returns false, sets ex, and leaves files
            // empty rather than null.
            Assert.False(FTPHelper.DownloadNotDownloadedFiles(config, Uri("Manca"), new QFatturaElettronica[0], destination, false, false, out files, out ex, m => true));
            Assert.Empty(files);
            Assert.NotNull(ex);
        }

        [Fact]
        public void PutFile_UploadsToTheSenderFolder()
        {
            string invoice = TestXml.Invoice("0000000", TestXml.Body("TD01", "5", "1.00"));
            Assert.True(FTPHelper.PutFile(Config(), local.Write("IT1_005.xml", invoice), out Exception ex), ex?.Message);
            Assert.Equal(invoice, File.ReadAllText(Path.Combine(remoteDisk, "Invio", "IT1_005.xml")));
            // A signed file goes up byte for byte, not as text
            byte[] signed = { 0x30, 0x82, 0xFF, 0xFE, 0x00, 0xC3, 0x28 };
            File.WriteAllBytes(Path.Combine(local.Path, "IT1_007.xml.p7m"), signed);
            Assert.True(FTPHelper.PutFile(Config(), Path.Combine(local.Path, "IT1_007.xml.p7m"), out ex), ex?.Message);
            // Compared as bytes, so any change made in transfer shows up.
            Assert.Equal(signed, File.ReadAllBytes(Path.Combine(remoteDisk, "Invio", "IT1_007.xml.p7m")));
            var config = Config();
            // Pointing the sender folder at one that does not exist must make PutFile return
            // false.
            config.FolderFattSender = Uri("Manca");
            Assert.False(FTPHelper.PutFile(config, local.Write("IT1_006.xml", invoice), out ex));
        }

        [Fact]
        public void SendAndPopulate_EndToEnd()
        {
            var config = Config();
            Assert.True(QFatturaElettronicaHelper.CreateQFEMFolders(local.Path, out Exception ex));
            string toSend = local.Write("DaInviare/IT01234567890_00010.xml", TestXml.Invoice("0000000", TestXml.Body("TD01", "10", "122.00")));

            // Without AutoMoveToInviate the file is sent and stays where it is
            Assert.True(QFEMDocumentsHelper.SendFatture(config, null, out List<string> sent, out ex), ex?.Message);
            // sent holds bare file names, not paths.
            Assert.Equal(new[] { "IT01234567890_00010.xml" }, sent);
            Assert.True(File.Exists(toSend));
            // The same file is sent again; with the flag on it is uploaded and moved to Inviate,
            // as the next three asserts check.
            config.AutoMoveToInviate = true;
            Assert.True(QFEMDocumentsHelper.SendFatture(config, null, out sent, out ex), ex?.Message);
            Assert.False(File.Exists(toSend));
            Assert.True(File.Exists(Path.Combine(local.Path, "Inviate", "IT01234567890_00010.xml")));
            Assert.True(File.Exists(Path.Combine(remoteDisk, "Invio", "IT01234567890_00010.xml")));

            // An RC receipt in Notifiche, an INVIATO state in Stati, and a received invoice in
            // Ricezione are what Populate must fetch and match.
            Remote("Notifiche/IT01234567890_00010_RC_001.xml", TestXml.Sdi("RicevutaConsegna", "IT01234567890_00010.xml", "2024-01-15T10:00:00"));
            Remote("Stati/IT01234567890_00010_INVIATO_1.xml", TestXml.Intermed("INVIATO", "1705300000000", ""));
            Remote("Ricezione/IT09876543210_00077.xml", TestXml.Invoice("ABC1234", TestXml.Body("TD01", "77", "50.00")));

            Assert.True(QFEMDocumentsHelper.Populate(config, true, true, m => true, null, out var emesse, out var ricevute, out ex), ex?.Message);
            var emessa = Assert.Single(emesse);
            // The receipt and the state both hang on the one invoice, and the status expected is
            // Concluso.
            Assert.Equal(2, emessa.Notifiche.Count);
            Assert.Equal(QFatturaStatus.Concluso, emessa.Status);
            Assert.Equal("77", Assert.Single(ricevute).DatiGeneraliDocumentoNumero);

            // A channel that cannot be reached is reported, and the local files are still read
            config.FolderFattReceiver = Uri("Manca");
            Assert.False(QFEMDocumentsHelper.Populate(config, true, true, m => true, null, out emesse, out ricevute, out ex));
            Assert.NotNull(ex);
            Assert.Single(ricevute);
        }
    }
}

/*
 * Checks the common invoice library against files built by TestXml and written into a TempFolder:
 * reading ordinary and simplified invoices body by body, reading the three notification families,
 * deriving B2B and PA status from attached notifications, unwrapping signed envelopes, honouring
 * declared encodings, and the helper parsers. A second class covers the log files, the folder tree
 * and the saved configuration. xUnit creates a new class instance for each test, so every test
 * writes into its own folder, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Velnetec.QFEM.General.Common;
using Xunit;

namespace QFEM.Tests
{
    public class QFatturaElettronicaTests : IDisposable
    {
        readonly TempFolder folder = new TempFolder();
        public void Dispose() { folder.Dispose(); }

        /// <summary>
        /// GetAttachment returns the attachment in this Base64 form, so the tests compare against
        /// the encoded text rather than the decoded bytes.
        /// </summary>
        static readonly string AllegatoBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("contenuto allegato"));

        string TwoBodies()
        {
            // One file holding two bodies: a TD01 invoice numbered 1 with total 172.00, a payment
            // row and attachment a.txt, and a TD04 document numbered 2 with total 150.00 and
            // attachment b.txt.
            return folder.Write("IT01234567890_00001.xml", TestXml.Invoice("0000000",
                TestXml.Body("TD01", "1", "172.00", TestXml.Pagamento + TestXml.Allegato("a.txt", AllegatoBase64)),
                TestXml.Body("TD04", "2", "150.00", TestXml.Allegato("b.txt", AllegatoBase64))));
        }

        [Fact]
        public void LoadXml_ReadsOrdinaryInvoiceBodyByBody()
        {
            string path = TwoBodies();
            var first = new QFatturaElettronica();
            // The second argument picks the body by zero-based index, here the first.
            Assert.True(first.LoadXml(path, 0, false, true, true));
            Assert.Equal(QMessageType.Fattura, first.MessageType);
            Assert.Equal("FPR12", first.Versione);
            // Counts the bodies in the file, whichever one is loaded.
            Assert.Equal(2, first.NumeroFattureInFile);
            Assert.Equal("IT01234567890", first.CedenteIdFiscaleIvaOCodiceFiscale);
            Assert.Equal("Alfa SRL", first.CedenteDenominazioneOCognomeNome);
            Assert.Equal("Rossi Mario", first.CessionarioDenominazioneOCognomeNome);
            Assert.Equal("RSSMRA80A01H501U", first.CessionarioIdFiscaleIvaOCodiceFiscale);
            Assert.Equal(new DateTime(2024, 1, 15), first.DatiGeneraliDocumentoData);
            Assert.Equal(172.00m, first.DatiGeneraliImportoTotaleDocumento);
            // The summary totals add up to the document total: 150.00 taxable plus 22.00 tax gives
            // 172.00; the second summary row carries nature N2.
            Assert.Equal(150.00m, first.DatiRiepilogoImponibileImportoTotale);
            Assert.Equal(22.00m, first.DatiRiepilogoImpostaTotale);
            Assert.Equal("N2", first.RigheDatiRiepilogo[1].Natura);
            // CUP and CIG codes are joined into a single labelled text.
            Assert.Equal("CUP: CUP1 CIG: CIG1", first.CodiceCUPCodiceCIGElenco);
            var pagamento = Assert.Single(first.RigheDatiPagamento);
            Assert.Equal(new DateTime(2024, 2, 15), pagamento.DataScadenzaPagamento);
            Assert.Equal(172.00m, pagamento.ImportoPagamento);
            Assert.Equal(new[] { "a.txt" }, first.Allegati);
            Assert.False(first.IsFatturaPA);

            // The credit note in the second body turns its totals negative, not its rows
            var second = new QFatturaElettronica(path, 1);
            Assert.True(second.IsTipoDocumentoNotaCredito);
            Assert.Equal(-150.00m, second.DatiGeneraliImportoTotaleDocumento);
            Assert.Equal(-150.00m, second.DatiRiepilogoImponibileImportoTotale);
            Assert.Equal(100.00m, second.RigheDatiRiepilogo[0].ImponibileImporto);
            Assert.Equal(new[] { "b.txt" }, second.Allegati);
        }

        [Fact]
        public void GetAttachment_ReadsTheContentOfTheLoadedBody()
        {
            string path = TwoBodies();
            var second = new QFatturaElettronica(path, 1);
            // Attachments are looked up only in the loaded body: the second body finds b.txt but
            // not a.txt, and an instance with nothing loaded finds neither, each miss returning
            // "".
            Assert.Equal(AllegatoBase64, second.GetAttachment("b.txt", path));
            Assert.Equal("", second.GetAttachment("a.txt", path));
            Assert.Equal("", new QFatturaElettronica().GetAttachment("b.txt", path));
        }

        [Fact]
        public void LoadXml_ReadsSimplifiedInvoice()
        {
            // The constructor loads the file and reports a simplified invoice (FSM10); IsFattura
            // covers this kind too.
            var f = new QFatturaElettronica(folder.Write("s.xml", TestXml.Semplificata()));
            Assert.Equal(QMessageType.FatturaSemplificata, f.MessageType);
            Assert.Equal("FSM10", f.Versione);
            Assert.Equal("Beta SNC", f.CedenteDenominazione);
            Assert.Equal("Verdi Luigi", f.CessionarioDenominazioneOCognomeNome);
            Assert.Equal("VRDLGU70A01F205X", f.CessionarioIdFiscaleIvaOCodiceFiscale);
            Assert.Equal("S1", f.DatiGeneraliDocumentoNumero);
            Assert.True(f.IsFattura);
        }

        [Fact]
        public void LoadXml_ReadsTheThreeKindsOfNotification()
        {
            var sdi = new QFatturaElettronica();
            // An SdI delivery receipt: its version comes from the namespace, and its date is read
            // as written, without a time zone conversion.
            Assert.True(sdi.LoadXml(folder.Write("IT01234567890_00001_RC_001.xml", TestXml.Sdi("RicevutaConsegna", "IT01234567890_00001.xml", "2024-01-15T10:30:00"))));
            Assert.Equal(QMessageType.MessaggioConsegna, sdi.MessageType);
            Assert.True(sdi.IsSdIMessage);
            Assert.Equal("1.0", sdi.Versione);
            Assert.Equal("IT01234567890_00001.xml", sdi.NomeFileFattura);
            Assert.Equal(new DateTime(2024, 1, 15, 10, 30, 0), sdi.DataOraRicezione);

            var intermed = new QFatturaElettronica();
            // An intermediary message carries its time as milliseconds since the Unix epoch, which
            // the check expects converted from UTC to local time.
            Assert.True(intermed.LoadXml(folder.Write("IT01234567890_00001_FIRMATO_7.xml", TestXml.Intermed("FIRMATO", "1705314600000", "IT01234567890_00001.xml.p7m"))));
            Assert.Equal(QMessageType.MessaggioFirmaIntermed, intermed.MessageType);
            Assert.True(intermed.IsIntermedMessage);
            // NomeFileFattura loses every extension while NomeFileFatturaIntermed keeps the full
            // name with .xml.p7m.
            Assert.Equal("IT01234567890_00001", intermed.NomeFileFattura);
            Assert.Equal("IT01234567890_00001.xml.p7m", intermed.NomeFileFatturaIntermed);
            Assert.Equal(new DateTime(2024, 1, 15, 10, 30, 0, DateTimeKind.Utc).ToLocalTime(), intermed.DataOraRicezione);

            var qfem = new QFatturaElettronica();
            // The program's own note message, marked as created by the user and carrying free
            // text.
            Assert.True(qfem.LoadXml(folder.Write("nota.xml", TestXml.Qfem("NoteQFEM", "IT01234567890_00001.xml", "2024-01-20T08:00:00", "telefonato"))));
            Assert.Equal(QMessageType.MessaggioNoteQFEM, qfem.MessageType);
            Assert.True(qfem.IsQFEMMessage && qfem.IsCreatedByUser);
            Assert.Equal("telefonato", qfem.Note);
            Assert.Equal("IT01234567890_00001.xml", qfem.NomeFileFattura);

            // An unknown document, a missing file and an empty path do not load
            var other = new QFatturaElettronica();
            // An unknown root still sets MessageType to Altro while LoadXml returns false.
            Assert.False(other.LoadXml(folder.Write("altro.xml", "<root/>")));
            Assert.Equal(QMessageType.Altro, other.MessageType);
            Assert.False(other.LoadXml(Path.Combine(folder.Path, "manca.xml")));
            // A blank path returns false instead of throwing.
            Assert.False(other.LoadXml(" "));
        }

        QFatturaElettronica Notifica(string content)
        {
            // A random file name keeps several notifications in one test from overwriting each
            // other.
            return new QFatturaElettronica(folder.Write(Guid.NewGuid().ToString("N") + ".xml", content));
        }

        [Fact]
        public void Status_B2BFollowsTheNewestNotificationThatCounts()
        {
            var f = new QFatturaElettronica(TwoBodies());
            // With no notifications a B2B invoice is waiting.
            Assert.Equal(QFatturaStatus.Attesa, f.Status);
            f.Notifiche.Add(Notifica(TestXml.Sdi("RicevutaConsegna", f.FileName, "2024-01-15T10:00:00")));
            f.Notifiche.Add(Notifica(TestXml.Sdi("NotificaScarto", f.FileName, "2024-01-15T09:00:00")));
            // The newest counting notification decides, not the list order: the receipt at 10:00
            // outranks the rejection at 09:00 added after it.
            Assert.Equal(QFatturaStatus.Concluso, f.Status);
            // Metadata is newer but does not count
            f.Notifiche.Add(Notifica(TestXml.Sdi("FileMetadati", f.FileName, "2024-01-16T09:00:00")));
            Assert.Equal(QFatturaStatus.Concluso, f.Status);
            // The program's own rejection decides whatever its date, and stops the scan
            f.Notifiche.Insert(0, Notifica(TestXml.Qfem("ScartoQFEM", f.FileName, "2024-01-01T00:00:00", "")));
            Assert.Equal(QFatturaStatus.Scarto, f.Status);
        }

        [Fact]
        public void Status_PAReadsThePAColumns()
        {
            // With this six-character recipient code IsFatturaPA is true, so status is read from
            // the PA settings of each message type.
            var f = new QFatturaElettronica(folder.Write("pa.xml", TestXml.Invoice("UFABCD", TestXml.Body("TD01", "1", "10.00"))));
            Assert.True(f.IsFatturaPA);
            f.Notifiche.Add(Notifica(TestXml.Sdi("RicevutaConsegna", f.FileName, "2024-01-15T10:00:00")));
            // Unlike B2B, delivery alone leaves a PA invoice waiting; only the lapse-of-terms
            // notification concludes it.
            Assert.Equal(QFatturaStatus.Attesa, f.Status);
            f.Notifiche.Add(Notifica(TestXml.Sdi("NotificaDecorrenzaTermini", f.FileName, "2024-01-30T10:00:00")));
            Assert.Equal(QFatturaStatus.Concluso, f.Status);
            // A notification has no status of its own
            Assert.Equal(QFatturaStatus.Indefinito, f.Notifiche[0].Status);
        }

        /// <summary>A CMS SignedData envelope holding the content and no signer, in DER.</summary>
        static byte[] SignedDataWithoutSigners(byte[] content)
        {
            // Builds one DER element: tag byte, length, then the joined parts. Lengths under 128
            // take one byte; longer ones take 0x82 and two big-endian bytes, so a 300-byte body
            // gets 82 01 2C.
            Func<int, byte[][], byte[]> der = (tag, parts) =>
            {
                byte[] body = parts.SelectMany(x => x).ToArray();
                byte[] length = body.Length < 128 ? new[] { (byte)body.Length } : new byte[] { 0x82, (byte)(body.Length >> 8), (byte)body.Length };
                return new[] { (byte)tag }.Concat(length).Concat(body).ToArray();
            };
            byte[] oidSignedData = { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x02 };
            byte[] oidData = { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x07, 0x01 };
            // The content is wrapped as an octet string inside a context tag, next to the content
            // type identifier.
            byte[] encapContent = der(0x30, new[] { oidData, der(0xA0, new[] { der(0x04, new[] { content }) }) });
            // The two empty sets leave the envelope without digest algorithms and without signers,
            // so reading it needs no certificate.
            byte[] signedData = der(0x30, new[] { new byte[] { 0x02, 0x01, 0x01 }, der(0x31, new byte[0][]), encapContent, der(0x31, new byte[0][]) });
            return der(0x30, new[] { oidSignedData, der(0xA0, new[] { signedData }) });
        }

        [Fact]
        public void GetXmlStringFromFile_OpensSignedEnvelopeInDerAndBase64()
        {
            string xml = TestXml.Invoice("0000000", TestXml.Body("TD01", "9", "1.00"));
            byte[] der = SignedDataWithoutSigners(Encoding.UTF8.GetBytes(xml));
            string derPath = Path.Combine(folder.Path, "f.xml.p7m");
            File.WriteAllBytes(derPath, der);
            // The same envelope also goes to disk as Base64 split into lines, to check that both
            // storage forms unwrap.
            string b64Path = folder.Write("g.xml.p7m", Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks));

            Assert.Equal(xml, QFatturaElettronicaHelper.GetXmlStringFromFile(derPath));
            Assert.Equal(xml, QFatturaElettronicaHelper.GetXmlStringFromFile(b64Path));
            // The constructor reads through the envelope as well, giving the invoice number
            // inside.
            Assert.Equal("9", new QFatturaElettronica(derPath).DatiGeneraliDocumentoNumero);
            // Text that is no envelope yields "" instead of an exception.
            Assert.Equal("", QFatturaElettronicaHelper.GetXmlStringFromFile(folder.Write("rotto.xml.p7m", "non è una busta")));
        }

        [Fact]
        public void GetXmlStringFromFile_HonoursTheDeclaredEncoding()
        {
            string path = Path.Combine(folder.Path, "latin.xml");
            // The file bytes are Latin-1 and the declaration says so; reading by the declaration
            // keeps the accented letter intact.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><a>Società</a>", Encoding.GetEncoding("ISO-8859-1"));
            // EndsWith keeps the check independent of whether the declaration is part of the
            // returned text.
            Assert.EndsWith("<a>Società</a>", QFatturaElettronicaHelper.GetXmlStringFromFile(path));
        }

        [Theory]
        [InlineData("http://www.fatturapa.gov.it/sdi/messaggi/v1.0", "1.0")]
        [InlineData("http://example.org/x/", "")]
        public void GetVersionFromNamespace_TakesTheTrailingVersion(string ns, string expected)
        {
            // The version is taken from a trailing "v1.0"-style segment; a namespace without one
            // gives "".
            Assert.Equal(expected, QFatturaElettronicaHelper.GetVersionFromNamespace(ns));
        }

        [Fact]
        public void TimestampToDateTime_ReadsMillisecondsOrIsoAndRejectsText()
        {
            // Digits are read as Unix milliseconds in UTC.
            Assert.Equal(new DateTime(2024, 1, 15, 10, 30, 0, DateTimeKind.Utc), QFatturaElettronicaHelper.TimestampToDateTime("1705314600000"));
            // An ISO time with an offset is converted: 10:30 at +01:00 becomes 09:30. DateTime
            // equality compares ticks only, so the Kind of the result does not affect the check.
            Assert.Equal(new DateTime(2024, 1, 15, 9, 30, 0), QFatturaElettronicaHelper.TimestampToDateTime("2024-01-15T10:30:00+01:00"));
            // Unparsable text gives null rather than throwing.
            Assert.Null(QFatturaElettronicaHelper.TimestampToDateTime("ieri"));
        }

        [Fact]
        public void QFileDaSdiFtpInfo_StripsTheWrappers()
        {
            // Wrappers are removed from the end one at a time: .enc, then .p7m, leaving
            // FI.1234.zip.
            var info = new QFileDaSdiFtpInfo("FI.1234.zip.p7m.enc");
            Assert.Equal("FI.1234.zip", info.InnerFileName);
            Assert.True(info.IsInnerTypeZip);
            Assert.False(info.IsInnerTypeXml);
            // The suffix tests ignore case, so .XML counts as XML.
            Assert.True(new QFileDaSdiFtpInfo("IT1_001.XML.p7m").IsInnerTypeXml);
        }

        [Fact]
        public void QTransformedXml_TurnsInvoiceIntoHtmlWithShippedStylesheet()
        {
            string path = TwoBodies();
            string xml = File.ReadAllText(path);
            var f = new QFatturaElettronica(path);
            // The stylesheet folder is the XSLT root, then the folder of this message type, then
            // the invoice version (FPR12); Single fails if it holds no .xsl or more than one.
            string xslFolder = Path.Combine(QFatturaElettronicaHelper.XSLTFolderPathRoot, QFatturaElettronicaHelper.GetMessageTypeInfo(f.MessageType).XsltFolder, f.Versione);
            var t = new QTransformedXml { XmlString = xml, XsltFilePath = Directory.GetFiles(xslFolder, "*.xsl").Single() };
            Assert.True(t.Transformed);
            Assert.Contains("Alfa SRL", t.TransformedString);
            Assert.Contains("Consulenza", t.TransformedString);
            // The HTML carries seller name, line description and IBAN from the test invoice, so it
            // is built from the data and not only from the template.
            Assert.Contains("IT60X0542811101000000123456", t.TransformedString);

            t.XsltFilePath = Path.Combine(folder.Path, "manca.xsl");
            // Pointing the same instance at a missing stylesheet gives Transformed false and empty
            // text.
            Assert.False(t.Transformed);
            Assert.Equal("", t.TransformedString);
        }
    }

    public class HelperFilesTests : IDisposable
    {
        readonly TempFolder folder = new TempFolder();
        public void Dispose() { folder.Dispose(); }

        [Fact]
        public void LOGHelper_InitWriteAndLastFile()
        {
            string log = Path.Combine(folder.Path, "Log");
            // InitLogFile creates the log folder and file; with a null name it still returns a
            // file path, which the rest of the test writes to.
            Assert.True(LOGHelper.InitLogFile("2024-01-01_log.txt", log, out string first, out Exception ex));
            Assert.True(LOGHelper.InitLogFile(null, log, out string second, out ex));
            Assert.True(LOGHelper.WriteLogFile(second, "info", "scaricati 2 file", out ex));
            // The level is written in upper case inside brackets before the message.
            Assert.Equal("[INFO] scaricati 2 file", File.ReadAllText(second).Trim());
            Assert.Equal(Path.GetFileName(second), Path.GetFileName(LOGHelper.GetLastLogFilePath(log)));
            // WriteLogFile does not create missing files: it returns false and hands back the
            // exception.
            Assert.False(LOGHelper.WriteLogFile(Path.Combine(log, "manca.txt"), "x", "y", out ex));
            Assert.NotNull(ex);
            // A folder that does not exist gives "".
            Assert.Equal("", LOGHelper.GetLastLogFilePath(Path.Combine(folder.Path, "manca")));
        }

        [Fact]
        public void CreateQFEMFolders_MakesTheTreeOrReportsWhy()
        {
            Assert.True(QFatturaElettronicaHelper.CreateQFEMFolders(folder.Path, out Exception ex));
            Assert.Null(ex);
            Assert.True(Directory.Exists(Path.Combine(folder.Path, QFatturaElettronicaHelper.FolderDaInviare)));
            Assert.True(Directory.Exists(Path.Combine(folder.Path, QFatturaElettronicaHelper.FolderNotificheIntermed)));
            // An empty root and a root that is an existing file both fail, the first with an
            // exception returned.
            Assert.False(QFatturaElettronicaHelper.CreateQFEMFolders("", out ex));
            Assert.NotNull(ex);
            Assert.False(QFatturaElettronicaHelper.CreateQFEMFolders(folder.Write("file", "x"), out ex));
        }

        [Fact]
        public void QFEMConfig_SavedAndLoadedBack()
        {
            // The test uses the real configuration file, so its previous content is saved first
            // and restored, or the file deleted, in finally.
            string path = QFEMConfig.ConfigFilePath;
            string previous = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                var config = new QFEMConfig { UriFTP = "ftp://127.0.0.1:2121", User = "u", Password = "p@ss", UseFTP = true, FTPType = QFTPType.SdI,
                    FTPMonthLimit = "3", FolderRootQFEM = folder.Path, GestEmesse = true, DesDitta = "Alfa SRL", PIVA = "01234567890", FirmaPassword = "f" };
                config.SelectedSkin = config.Skins[0];
                Assert.True(config.Save(out Exception ex), ex?.Message);
                // The password does not appear in the saved file as written, yet Load returns it
                // unchanged.
                Assert.DoesNotContain("p@ss", File.ReadAllText(path));

                var loaded = QFEMConfig.Load();
                Assert.Equal("ftp://127.0.0.1:2121", loaded.UriFTP);
                Assert.Equal("p@ss", loaded.Password);
                Assert.Equal("f", loaded.FirmaPassword);
                Assert.Equal(QFTPType.SdI, loaded.FTPType);
                Assert.True(loaded.IsFTPTypeSdI && loaded.UseFTP && loaded.GestEmesse && !loaded.GestRicevute);
                // FTPMonthLimit "3" gives a lower limit of today minus three months.
                Assert.Equal(DateTime.Today.AddMonths(-3), loaded.FTPLowerLimitDate);
                Assert.Equal("Alfa SRL", loaded.DesDitta);
                Assert.Equal("Default", loaded.SelectedSkin.Id);

                // The copy constructor gives an independent config: clearing the limit on the copy
                // makes its date null while the loaded one keeps its own.
                var copy = new QFEMConfig(loaded) { FTPMonthLimit = "" };
                Assert.Null(copy.FTPLowerLimitDate);
                Assert.Equal("01234567890", copy.PIVA);
                Assert.NotNull(loaded.FTPLowerLimitDate);

                File.WriteAllText(path, "non xml");
                // A file that is not XML makes Load return null, the case LoadConfig in the view
                // handles by applying a default config.
                Assert.Null(QFEMConfig.Load());
            }
            finally
            {
                if (previous != null) File.WriteAllText(path, previous); else File.Delete(path);
            }
        }
    }
}

/*
 * Tests QFEMDocumentsHelper on a temporary folder laid out by CreateQFEMFolders, with no FTP
 * channel configured, so every file it reads is local. Populate is fed outgoing invoices, one
 * broken file, an SdI receipt, an intermediary state, and a received invoice with its metadata
 * message. The test then checks which notification lands on which invoice body, the resulting
 * statuses, that progress ends at 100, and that the broken file is logged. SendFatture is checked
 * to fail without FTP and leave the file where it was.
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
    /// Disposable so that xUnit deletes the temporary folder after each test.
    /// </summary>
    public class QFEMDocumentsHelperTests : IDisposable
    {
        readonly TempFolder folder = new TempFolder();
        public void Dispose() { folder.Dispose(); }

        QFEMConfig LocalConfig()
        {
            Assert.True(QFatturaElettronicaHelper.CreateQFEMFolders(folder.Path, out Exception ex));
            return new QFEMConfig { FolderRootQFEM = folder.Path, GestEmesse = true, GestRicevute = true };
        }

        [Fact]
        public void Populate_HangsEachNotificationOnItsInvoice()
        {
            var config = LocalConfig();
            // The file names tie each notification to one invoice: _00001 in Inviate gets the RC
            // receipt, _00002 in DaInviare gets the SCARTATO state.
            folder.Write("DaInviare/IT01234567890_00002.xml", TestXml.Invoice("0000000", TestXml.Body("TD01", "2", "10.00")));
            folder.Write("Inviate/IT01234567890_00001.xml", TestXml.Invoice("0000000", TestXml.Body("TD01", "1a", "10.00"), TestXml.Body("TD01", "1b", "20.00")));
            folder.Write("Inviate/rotto.xml", "<FatturaElettronica versione=\"FPR12\">");
            folder.Write("Notifiche/IT01234567890_00001_RC_001.xml", TestXml.Sdi("RicevutaConsegna", "IT01234567890_00001.xml.p7m", "2024-01-15T10:00:00"));
            folder.Write("NotificheIntermed/IT01234567890_00002_SCARTATO_1.xml", TestXml.Intermed("SCARTATO", "1705314600000", ""));
            folder.Write("Ricevute/IT09876543210_AB1.xml", TestXml.Invoice("ABC1234", TestXml.Body("TD01", "R1", "5.00")));
            folder.Write("Ricevute/IT09876543210_AB1_MT_001.xml", TestXml.Sdi("FileMetadati", "IT09876543210_AB1.xml", "2024-01-15T10:00:00"));
            var steps = new List<QProgressInfo>();

            Assert.True(QFEMDocumentsHelper.Populate(config, true, true, null, steps.Add, out var emesse, out var ricevute, out Exception ex));

            // Expected order: the DaInviare file before the Inviate one, and the bodies of a file
            // in their order inside it.
            Assert.Equal(new[] { "2", "1a", "1b" }, emesse.Select(x => x.DatiGeneraliDocumentoNumero));
            Assert.Equal(QFatturaStatus.Scarto, emesse[0].Status);
            // Both bodies of the file get the delivery receipt
            Assert.All(emesse.Skip(1), x => Assert.Equal(QFatturaStatus.Concluso, x.Status));
            var ricevuta = Assert.Single(ricevute);
            Assert.Equal(QMessageType.MessaggioMetadati, Assert.Single(ricevuta.Notifiche).MessageType);
            // steps collects every progress callback, and the last one must report 100.
            Assert.Equal(100, steps.Last().Index);
            // The file that fails to load is skipped and logged
            Assert.Contains("rotto.xml", File.ReadAllText(LOGHelper.GetLastLogFilePath(Path.Combine(folder.Path, "Log"))));

            // Only the list asked for is read
            Assert.True(QFEMDocumentsHelper.Populate(config, false, true, null, null, out emesse, out ricevute, out ex));
            // With the first flag false the outgoing list comes back empty, not null.
            Assert.Empty(emesse);
            Assert.Single(ricevute);
        }

        [Fact]
        public void SendFatture_WithoutFtpSendsNothing()
        {
            var config = LocalConfig();
            config.AutoMoveToInviate = true;
            string path = folder.Write("DaInviare/IT01234567890_00003.xml", TestXml.Invoice("0000000", TestXml.Body("TD01", "3", "1.00")));
            // Even with AutoMoveToInviate on, a failed send must report an exception, list nothing
            // as sent, and keep the file in DaInviare.
            Assert.False(QFEMDocumentsHelper.SendFatture(config, null, out List<string> sent, out Exception ex));
            Assert.NotNull(ex);
            Assert.Empty(sent);
            Assert.True(File.Exists(path));
        }
    }
}

/*
 * Shared test helpers. TempFolder gives each test a unique directory under the system temp path
 * and removes it on Dispose. TestXml builds invoices, a simplified invoice, SdI messages,
 * intermediary states and QFEM notes by plain string concatenation. Tests compose an invoice as
 * Invoice(recipient code, Body(...), Body(...)), so one file can hold several bodies, and Body's
 * extra argument takes the Pagamento or Allegato fragments. Values are inserted without escaping,
 * so callers must pass text that is already valid XML.
 */
using System;
using System.IO;

// Mono's loader can crash when two test classes load assemblies at the same time, so the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QFEM.Tests
{
    /// <summary>
    /// Invoice and notification files the tests write, and a temporary folder for them.
    /// </summary>
    public class TempFolder : IDisposable
    {
        /// <summary>
        /// A GUID in each name keeps separate tests and repeated runs from sharing a folder.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "qfem-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Created at once, so Write and the code under test can rely on the root existing.
        /// </summary>
        public TempFolder() { Directory.CreateDirectory(Path); }

        /// <summary>
        /// fileName may include subfolders, e.g. "DaInviare/x.xml"; any missing ones are created
        /// first, and the full path is returned.
        /// </summary>
        public string Write(string fileName, string content)
        {
            string full = System.IO.Path.Combine(Path, fileName);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
            File.WriteAllText(full, content);
            return full;
        }

        /// <summary>
        /// Any error is swallowed so that a failed delete never fails a test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(Path, true); } catch { } }
    }

    public static class TestXml
    {
        /// <summary>
        /// codiceDestinatario fills CodiceDestinatario, and each body string is appended in order
        /// after the header, giving one FatturaElettronicaBody per argument.
        /// </summary>
        public static string Invoice(string codiceDestinatario, params string[] bodies)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><p:FatturaElettronica versione=\"FPR12\" xmlns:p=\"http://ivaservizi.agenziaentrate.gov.it/docs/xsd/fatture/v1.2\">"
                + "<FatturaElettronicaHeader><DatiTrasmissione><CodiceDestinatario>" + codiceDestinatario + "</CodiceDestinatario></DatiTrasmissione>"
                + "<CedentePrestatore><DatiAnagrafici><IdFiscaleIVA><IdPaese>IT</IdPaese><IdCodice>01234567890</IdCodice></IdFiscaleIVA><Anagrafica><Denominazione>Alfa SRL</Denominazione></Anagrafica></DatiAnagrafici>"
                + "<Sede><Indirizzo>Via Roma</Indirizzo><CAP>00100</CAP><Comune>Roma</Comune><Provincia>RM</Provincia><Nazione>IT</Nazione></Sede></CedentePrestatore>"
                + "<CessionarioCommittente><DatiAnagrafici><CodiceFiscale>RSSMRA80A01H501U</CodiceFiscale><Anagrafica><Nome>Mario</Nome><Cognome>Rossi</Cognome></Anagrafica></DatiAnagrafici></CessionarioCommittente>"
                + "</FatturaElettronicaHeader>" + string.Concat(bodies) + "</p:FatturaElettronica>";
        }

        /// <summary>
        /// Only type, number and total vary; contract, line and summary data are fixed, and extra
        /// is inserted just before the body closes.
        /// </summary>
        public static string Body(string tipoDocumento, string numero, string totale, string extra = "")
        {
            return "<FatturaElettronicaBody><DatiGenerali><DatiGeneraliDocumento><TipoDocumento>" + tipoDocumento + "</TipoDocumento><Divisa>EUR</Divisa><Data>2024-01-15</Data>"
                + "<Numero>" + numero + "</Numero><ImportoTotaleDocumento>" + totale + "</ImportoTotaleDocumento></DatiGeneraliDocumento>"
                + "<DatiContratto><IdDocumento>1</IdDocumento><CodiceCUP>CUP1</CodiceCUP><CodiceCIG>CIG1</CodiceCIG></DatiContratto></DatiGenerali>"
                + "<DatiBeniServizi><DettaglioLinee><NumeroLinea>1</NumeroLinea><Descrizione>Consulenza</Descrizione><PrezzoUnitario>100.00</PrezzoUnitario><PrezzoTotale>100.00</PrezzoTotale><AliquotaIVA>22.00</AliquotaIVA></DettaglioLinee>"
                + "<DatiRiepilogo><AliquotaIVA>22.00</AliquotaIVA><ImponibileImporto>100.00</ImponibileImporto><Imposta>22.00</Imposta><EsigibilitaIVA>I</EsigibilitaIVA></DatiRiepilogo>"
                + "<DatiRiepilogo><AliquotaIVA>0.00</AliquotaIVA><Natura>N2</Natura><ImponibileImporto>50.00</ImponibileImporto><Imposta>0.00</Imposta></DatiRiepilogo></DatiBeniServizi>"
                + extra + "</FatturaElettronicaBody>";
        }

        /// <summary>
        /// Fits Body's extra argument, where it lands after DatiBeniServizi.
        /// </summary>
        public const string Pagamento = "<DatiPagamento><CondizioniPagamento>TP02</CondizioniPagamento><DettaglioPagamento><ModalitaPagamento>MP05</ModalitaPagamento>"
            + "<DataScadenzaPagamento>2024-02-15</DataScadenzaPagamento><ImportoPagamento>172.00</ImportoPagamento><IstitutoFinanziario>Banca</IstitutoFinanziario><IBAN>IT60X0542811101000000123456</IBAN></DettaglioPagamento></DatiPagamento>";

        /// <summary>
        /// base64 is inserted as given; the fragment also fits Body's extra argument.
        /// </summary>
        public static string Allegato(string nome, string base64)
        {
            return "<Allegati><NomeAttachment>" + nome + "</NomeAttachment><Attachment>" + base64 + "</Attachment></Allegati>";
        }

        public static string Semplificata()
        {
            // A fixed simplified invoice in the v1.0 namespace with version FSM10, with nothing
            // passed in.
            return "<?xml version=\"1.0\"?><p:FatturaElettronicaSemplificata versione=\"FSM10\" xmlns:p=\"http://ivaservizi.agenziaentrate.gov.it/docs/xsd/fatture/v1.0\">"
                + "<FatturaElettronicaHeader><DatiTrasmissione><CodiceDestinatario>ABC1234</CodiceDestinatario></DatiTrasmissione>"
                + "<CedentePrestatore><IdFiscaleIVA><IdPaese>IT</IdPaese><IdCodice>01234567890</IdCodice></IdFiscaleIVA><Denominazione>Beta SNC</Denominazione></CedentePrestatore>"
                + "<CessionarioCommittente><IdentificativiFiscali><CodiceFiscale>VRDLGU70A01F205X</CodiceFiscale></IdentificativiFiscali><AltriDatiIdentificativi><Nome>Luigi</Nome><Cognome>Verdi</Cognome></AltriDatiIdentificativi></CessionarioCommittente>"
                + "</FatturaElettronicaHeader><FatturaElettronicaBody><DatiGenerali><DatiGeneraliDocumento><TipoDocumento>TD07</TipoDocumento><Divisa>EUR</Divisa><Data>2024-03-01</Data><Numero>S1</Numero></DatiGeneraliDocumento></DatiGenerali>"
                + "<DatiBeniServizi><Descrizione>Pranzo</Descrizione><Importo>30.00</Importo><DatiIVA><Imposta>2.73</Imposta></DatiIVA></DatiBeniServizi></FatturaElettronicaBody></p:FatturaElettronicaSemplificata>";
        }

        /// <summary>An SdI message, e.g. RicevutaConsegna, about the invoice file nomeFile.</summary>
        public static string Sdi(string rootName, string nomeFile, string dataOraRicezione)
        {
            // rootName becomes the element name in the types namespace, and nomeFile may carry
            // .p7m, as the notification in DocumentsTests does.
            return "<?xml version=\"1.0\"?><types:" + rootName + " xmlns:types=\"http://www.fatturapa.gov.it/sdi/messaggi/v1.0\" versione=\"1.0\"><IdentificativoSdI>111</IdentificativoSdI>"
                + "<NomeFile>" + nomeFile + "</NomeFile><DataOraRicezione>" + dataOraRicezione + "</DataOraRicezione></types:" + rootName + ">";
        }

        public static string Intermed(string stato, string timestamp, string nomeFileSdi)
        {
            // A bare element with no declaration or namespace; timestamp is written exactly as
            // passed.
            return "<statoElaborazione><stato>" + stato + "</stato><timestamp>" + timestamp + "</timestamp><nomeFileSdi>" + nomeFileSdi + "</nomeFileSdi></statoElaborazione>";
        }

        public static string Qfem(string rootName, string nomeFile, string dataOra, string note)
        {
            // CreatedByUser is fixed, and the note text is written unescaped.
            return "<" + rootName + " Version=\"1.0\" CreatedByUser=\"1\"><NomeFile>" + nomeFile + "</NomeFile><DataOra>" + dataOra + "</DataOra><Note>" + note + "</Note></" + rootName + ">";
        }
    }
}

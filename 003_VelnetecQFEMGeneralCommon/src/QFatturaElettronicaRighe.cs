using System;

namespace Velnetec.QFEM.General.Common
{
    /// <summary>
    /// Una riga DatiRiepilogo della fattura
    /// </summary>
    public class QFatturaElettronicaRigaDatiRiepilogo
    {
        public decimal AliquotaIVA { get; set; }
        public string Natura { get; set; }
        public decimal ImponibileImporto { get; set; }
        public decimal Imposta { get; set; }
        public string EsigibilitaIVA { get; set; }
    }

    /// <summary>
    /// Una riga DettaglioPagamento della fattura
    /// </summary>
    public class QFatturaElettronicaRigaDatiPagamento
    {
        public string ModalitaPagamento { get; set; }
        public DateTime? DataScadenzaPagamento { get; set; }
        public decimal ImportoPagamento { get; set; }
        public string IBAN { get; set; }
        public string IstitutoFinanziario { get; set; }
        public string ABI { get; set; }
        public string CAB { get; set; }
        public string BIC { get; set; }
    }

    /// <summary>
    /// Avanzamento di un'operazione lunga; Index -100 chiude la finestra di attesa
    /// </summary>
    public class QProgressInfo
    {
        public int Index { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Tipo di un messaggio: chi ne possiede lo schema, dove sono i suoi XSLT e che stato dà alla fattura
    /// </summary>
    public class QMessageTypeInfo
    {
        public QMessageSchemaOwner Owner { get; set; }
        public string XsltFolder { get; set; }
        public QFatturaStatus FatturaStatusB2B { get; set; }
        public QFatturaStatus FatturaStatusPA { get; set; }
        public bool AlwaysSetStatusB2B { get; set; }
        public bool AlwaysSetStatusPA { get; set; }
    }

    /// <summary>
    /// Un file ricevuto dal canale FTP dello SdI: il nome interno è quello senza gli involucri .p7m ed .enc
    /// </summary>
    public class QFileDaSdiFtpInfo
    {
        public string InnerFileName { get; private set; }
        public bool IsInnerTypeZip { get; private set; }
        public bool IsInnerTypeXml { get; private set; }

        public QFileDaSdiFtpInfo(string remoteFileName)
        {
            string s = remoteFileName ?? "";
            while (s.EndsWith(".p7m", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".enc", StringComparison.OrdinalIgnoreCase))
                s = s.Substring(0, s.Length - 4);
            InnerFileName = s;
            IsInnerTypeZip = s.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
            IsInnerTypeXml = s.EndsWith(".xml", StringComparison.OrdinalIgnoreCase);
        }
    }
}

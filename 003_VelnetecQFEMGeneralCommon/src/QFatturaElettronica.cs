/*
 * Loads one FatturaElettronica XML file into a bindable object: an ordinary invoice, a simplified
 * invoice, or a notification message about an invoice. LoadXml reads the file text through
 * QFatturaElettronicaHelper and sets FileName and MessageType. It then hands the root element to
 * one loader per schema; for notifications, the loader is picked by the message type's Owner.
 * Every loader writes through property setters, so each change raises PropertyChanged, and a
 * handler subscribed in the constructor re-raises the computed flags that depend on that property.
 * Notification objects related to an invoice are kept in Notifiche, and Status is recomputed from
 * them by GetStatus on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

using System.ComponentModel;

namespace Velnetec.QFEM.General.Common
{
    public class QFatturaElettronica : INotifyPropertyChanged
    {
        /// <summary>
        /// File name without directory, set by LoadXml with Path.GetFileName; the intermediary
        /// loader cuts the invoice name out of it, so it must be set before that loader runs.
        /// </summary>
        private string sFileName;
        /// <summary>
        /// The path exactly as passed to LoadXml, kept even when only the name is loaded.
        /// </summary>
        private string sFileFullPath;
        /// <summary>
        /// Set by LoadXml from the helper before any loader runs; it drives every Is* flag, the
        /// loader chosen and the file-name markers searched by the intermediary loader.
        /// </summary>
        private QMessageType messageType;

        /// <summary>
        /// Depending on the loader, this comes from the root versione attribute, the root
        /// namespace, the constant "0" or the Version attribute; notification loaders report
        /// success only when it is non-blank.
        /// </summary>
        private string sVersione;
        private string sCodiceDestinatario;
        private string sPecDestinatario;

        /// <summary>
        /// Seller identity fields; the IdPaese/IdCodice pair and CodiceFiscale feed
        /// CedenteIdFiscaleIvaOCodiceFiscale, the name fields feed
        /// CedenteDenominazioneOCognomeNome.
        /// </summary>
        private string sCedenteIdFiscaleIvaIdPaese;
        private string sCedenteIdFiscaleIvaIdCodice;
        private string sCedenteCodiceFiscale;
        private string sCedenteDenominazione;
        private string sCedenteNome;
        private string sCedenteCognome;

        /// <summary>
        /// Seller address parts, read only by the ordinary-invoice loader from
        /// CedentePrestatore/Sede.
        /// </summary>
        private string sCedenteSedeIndirizzo;
        private string sCedenteSedeNumeroCivico;
        private string sCedenteSedeCAP;
        private string sCedenteSedeComune;
        private string sCedenteSedeProvincia;
        private string sCedenteSedeNazione;

        /// <summary>
        /// Buyer identity fields, combined by the same fallback rules as the seller's.
        /// </summary>
        private string sCessionarioIdFiscaleIvaIdPaese;
        private string sCessionarioIdFiscaleIvaIdCodice;
        private string sCessionarioCodiceFiscale;
        private string sCessionarioDenominazione;
        private string sCessionarioNome;
        private string sCessionarioCognome;

        /// <summary>
        /// Raw TipoDocumento code; the literal TD04 switches on the sign flip of the totals while
        /// loading.
        /// </summary>
        private string sDatiGeneraliDocumentoTipoDocumento;
        private string sDatiGeneraliDocumentoDivisa;
        private DateTime? dDatiGeneraliDocumentoData;
        private string sDatiGeneraliDocumentoNumero;

        /// <summary>
        /// Document total as parsed with invariant culture, negated after parsing for TD04
        /// documents.
        /// </summary>
        private decimal? nDatiGeneraliImportoTotaleDocumento;

        private bool bDatiGeneraliDocumentoBolloVirtuale;
        private decimal? nDatiGeneraliDocumentoImportoBollo;

        /// <summary>
        /// Space-separated "CUP: …" and "CIG: …" entries, built only when LoadXml is asked for
        /// them, otherwise left empty.
        /// </summary>
        private string sCodiceCUPCodiceCIGElenco;

        /// <summary>
        /// Sums over all DatiRiepilogo rows of the loaded body, reset to 0 before summing and
        /// negated for TD04.
        /// </summary>
        private decimal? nDatiRiepilogoImponibileImportoTotale;
        private decimal? nDatiRiepilogoImpostaTotale;

        /// <summary>
        /// Both row lists are created once in the constructor and then cleared and refilled by each
        /// load, so bound views keep the same list instance.
        /// </summary>
        private List<QFatturaElettronicaRigaDatiRiepilogo> righeDatiRiepilogo;
        private List<QFatturaElettronicaRigaDatiPagamento> righeDatiPagamento;

        /// <summary>
        /// Attachment names only; the attachment content stays in the file and is read on demand by
        /// GetAttachment.
        /// </summary>
        private ObservableCollection<string> allegati;

        /// <summary>
        /// Invoice file names and reception time taken from notification messages, used to link a
        /// notification to its invoice.
        /// </summary>
        private string sNomeFileFattura;
        private string sNomeFileFatturaIntermed;
        private DateTime? dDataOraRicezione;

        private string sNote;

        /// <summary>
        /// Set from the CreatedByUser attribute of QFEM-owned messages, "1" meaning true.
        /// </summary>
        private bool bIsCreatedByUser;

        private bool hasToMove;

        /// <summary>
        /// Zero-based index of the FatturaElettronicaBody that was loaded; GetAttachment reads the
        /// same body again through it.
        /// </summary>
        private int nPosizioneFatturaInFile;
        /// <summary>
        /// Count of FatturaElettronicaBody elements in the file; GetAttachment does nothing while
        /// it is 0.
        /// </summary>
        private int nNumeroFattureInFile;

        private bool bNewEntry;

        private string sIdGroup;

        /// <summary>
        /// Notification objects for this invoice; the setter keeps a CollectionChanged handler on
        /// whichever collection is current, so adding or removing items re-raises Status.
        /// </summary>
        private ObservableCollection<QFatturaElettronica> notifiche;

        public string FileName
        {
            get { return sFileName; }
            set 
            { 
                // An equal value raises nothing; every stored property below uses the same
                // compare-then-raise pattern, so assigning a property its current value is silent.
                if (sFileName != value) 
                    {
                    sFileName = value;
                    RaisePropertyChanged("FileName");
                }
            }
        }
        public string FileFullPath
        {
            get { return sFileFullPath; }
            set 
            { 
                if (sFileFullPath != value) 
                    {
                    sFileFullPath = value;
                    RaisePropertyChanged("FileFullPath");
                }
            }
        }
        public QMessageType MessageType
        {
            get { return messageType; }
            set 
            {
                if (messageType != value)
                 {
                    messageType = value;
                    RaisePropertyChanged("MessageType");
                }
            }
        }

        /// <summary>
        /// Computed from MessageType on each read; the private setter ignores its value and only
        /// raises the notification, which the PropertyChanged handler triggers when MessageType
        /// changes.
        /// </summary>
        public bool IsIntermedMessage
        {
            get
            {
                return (MessageType == QMessageType.MessaggioScartoIntermed)
                    || (MessageType == QMessageType.MessaggioFirmaIntermed)
                    || (MessageType == QMessageType.MessaggioInviatoIntermed)
                    || (MessageType == QMessageType.MessaggioAltroIntermed);
            }
            private set
            {
                RaisePropertyChanged("IsIntermedMessage");
            }
        }
        /// <summary>
        /// Computed from MessageType alone; re-raised together with IsIntermedMessage and
        /// IsQFEMMessage whenever MessageType changes.
        /// </summary>
        public bool IsSdIMessage
        {
            get
            {
                return (MessageType == QMessageType.MessaggioAttestazioneTrasmissione)
                    || (MessageType == QMessageType.MessaggioConsegna)
                    || (MessageType == QMessageType.MessaggioDecorrenzaTermini)
                    || (MessageType == QMessageType.MessaggioEsitoCedente)
                    || (MessageType == QMessageType.MessaggioEsitoCommittente)
                    || (MessageType == QMessageType.MessaggioMancataConsegna)
                    || (MessageType == QMessageType.MessaggioMetadati)
                    || (MessageType == QMessageType.MessaggioScarto)
                    || (MessageType == QMessageType.MessaggioScartoCommittente)
                    || (MessageType == QMessageType.MessaggioEsitoFtp)
                    || (MessageType == QMessageType.MessaggioMancataConsegnaPA)
                    || (MessageType == QMessageType.MessaggioScartoPA);
            }    
            private set
                {
                RaisePropertyChanged("IsSdIMessage");
            }
        }
        /// <summary>
        /// Computed from MessageType; its notification also makes the handler re-raise IsNotifica.
        /// </summary>
        public bool IsQFEMMessage
        {
            get
            {
                return (MessageType == QMessageType.MessaggioInviatoQFEM)
                    || (MessageType == QMessageType.MessaggioNoteQFEM)
                    || (MessageType == QMessageType.MessaggioChiusoQFEM)
                    || (MessageType == QMessageType.MessaggioScartoQFEM);
            }
            private set
            {
                RaisePropertyChanged("IsQFEMMessage");
            }
        }
        /// <summary>
        /// True for both the ordinary and the simplified invoice; GetStatus computes a status only
        /// when this is true, and returns Indefinito otherwise.
        /// </summary>
        public bool IsFattura
        {
            get
            {
                return (MessageType == QMessageType.Fattura) || (MessageType == QMessageType.FatturaSemplificata);
            }
            private set
            {
                RaisePropertyChanged("IsFattura");
            }
        }
        /// <summary>
        /// Unlike IsFattura, excludes FatturaSemplificata, for example to tell which layouts carry
        /// totals and riepilogo rows.
        /// </summary>
        public bool IsFatturaOrdinaria
        {
            get
            {
                return (MessageType == QMessageType.Fattura);
            }
            private set
            {
                RaisePropertyChanged("IsFatturaOrdinaria");
            }
        }
        /// <summary>
        /// True when any of the three notification groups matches; a MessageType outside all groups
        /// and both invoice types leaves both this and IsFattura false.
        /// </summary>
        public bool IsNotifica
        {
            get
            {
                return IsIntermedMessage || IsSdIMessage || IsQFEMMessage;
            }
            private set
            {
                RaisePropertyChanged("IsNotifica");
            }
        }

        /// <summary>
        /// Private setter: only the loaders and GetAttachment write it.
        /// </summary>
        public string Versione
        {
            get { return sVersione; }
            private set
            {
                if (sVersione != value)
                {
                    sVersione = value;
                    RaisePropertyChanged("Versione");
                }
            }
        }
        /// <summary>
        /// Besides its own notification, a change raises CodiceOPecDestinatario here and, through
        /// the PropertyChanged handler, IsFatturaPA, which in turn picks the PA or B2B status
        /// columns in GetStatus.
        /// </summary>
        public string CodiceDestinatario
        {
            get { return sCodiceDestinatario; }
            set
            {
                if (value != sCodiceDestinatario)
                {
                    sCodiceDestinatario = value;
                    RaisePropertyChanged("CodiceDestinatario");
                    
                    // The assigned text is discarded; the write only fires the combined property's
                    // notification.
                    CodiceOPecDestinatario = "";
                }
            }
        }
        public string PecDestinatario
        {
            get { return sPecDestinatario; }
            set
            {
                if (value != sPecDestinatario)
                {
                    sPecDestinatario = value;
                    RaisePropertyChanged("PecDestinatario");

                    CodiceOPecDestinatario = "";
                }
            }
        }
        /// <summary>
        /// A non-empty PEC wins over the code: code "ABC123" with PEC "x@y" reads "x@y"; with an
        /// empty or null PEC it reads "ABC123", and with both null it reads null.
        /// </summary>
        public string CodiceOPecDestinatario
        {
            get
            {
                string s = CodiceDestinatario;
                if (!String.IsNullOrEmpty(PecDestinatario)) s = PecDestinatario;
                return s;
            }
            // Value ignored; used by the two source setters to raise the notification.
            set
            {
                RaisePropertyChanged("CodiceOPecDestinatario");
            }
        }

        public string CessionarioIdFiscaleIvaIdPaese
        {
            get { return sCessionarioIdFiscaleIvaIdPaese; }
            set
            {
                if (value != sCessionarioIdFiscaleIvaIdPaese)
                {
                    sCessionarioIdFiscaleIvaIdPaese = value;
                    RaisePropertyChanged("CessionarioIdFiscaleIvaIdPaese");
                    
                    // Writing "" only re-raises the combined identifier; the value is never
                    // stored.
                    CessionarioIdFiscaleIvaOCodiceFiscale = "";
                }
            }
        }
        public string CessionarioIdFiscaleIvaIdCodice
        {
            get { return sCessionarioIdFiscaleIvaIdCodice; }
            set
            {
                if (value != sCessionarioIdFiscaleIvaIdCodice)
                {
                    sCessionarioIdFiscaleIvaIdCodice = value;
                    RaisePropertyChanged("CessionarioIdFiscaleIvaIdCodice");
                    
                    CessionarioIdFiscaleIvaOCodiceFiscale = "";
                }
            }
        }
        public string CessionarioCodiceFiscale
        {
            get { return sCessionarioCodiceFiscale; }
            set
            {
                if (value != sCessionarioCodiceFiscale)
                {
                    sCessionarioCodiceFiscale = value;
                    RaisePropertyChanged("CessionarioCodiceFiscale");
                    
                    CessionarioIdFiscaleIvaOCodiceFiscale = "";
                }
            }
        }
        /// <summary>
        /// IdPaese and IdCodice are concatenated, so "IT" and "123" give "IT123"; null parts
        /// concatenate as empty, so only when both are null or empty does CodiceFiscale take over,
        /// and a lone IdPaese still wins over it.
        /// </summary>
        public string CessionarioIdFiscaleIvaOCodiceFiscale
        {
            get
            {
                string s = CessionarioIdFiscaleIvaIdPaese + CessionarioIdFiscaleIvaIdCodice;
                if (String.IsNullOrEmpty(s)) s = CessionarioCodiceFiscale;
                return s;
            }
            set
            {
                RaisePropertyChanged("CessionarioIdFiscaleIvaOCodiceFiscale");
            }
        }
        public string CessionarioDenominazione
        {
            get { return sCessionarioDenominazione; }
            set
            {
                if (value != sCessionarioDenominazione)
                {
                    sCessionarioDenominazione = value;
                    RaisePropertyChanged("CessionarioDenominazione");
                
                    CessionarioDenominazioneOCognomeNome = "";
                }
            }
        }
        public string CessionarioNome
        {
            get { return sCessionarioNome; }
            set
            {
                if (value != sCessionarioNome)
                {
                    sCessionarioNome = value;
                    RaisePropertyChanged("CessionarioNome");
                    
                    CessionarioDenominazioneOCognomeNome = "";
                }
            }
        }
        public string CessionarioCognome
        {
            get { return sCessionarioCognome; }
            set
            {
                if (value != sCessionarioCognome)
                {
                    sCessionarioCognome = value;
                    RaisePropertyChanged("CessionarioCognome");
                    
                    CessionarioDenominazioneOCognomeNome = "";
                }
            }
        }
        /// <summary>
        /// Denominazione wins when non-empty; otherwise Cognome, a space and Nome, so both names
        /// null yields a single space rather than an empty string.
        /// </summary>
        public string CessionarioDenominazioneOCognomeNome
        {
            get
            {
                string s = CessionarioDenominazione;
                if (String.IsNullOrEmpty(CessionarioDenominazione)) s = CessionarioCognome + " " + CessionarioNome;
                return s;
            }
            set
            {
                RaisePropertyChanged("CessionarioDenominazioneOCognomeNome");
            }
        }

        public string CedenteIdFiscaleIvaIdPaese
        {
            get { return sCedenteIdFiscaleIvaIdPaese; }
            set
            {
                if (value != sCedenteIdFiscaleIvaIdPaese)
                {
                    sCedenteIdFiscaleIvaIdPaese = value;
                    RaisePropertyChanged("CedenteIdFiscaleIvaIdPaese");
                    
                    CedenteIdFiscaleIvaOCodiceFiscale = "";
                }
            }
        }
        public string CedenteIdFiscaleIvaIdCodice
        {
            get { return sCedenteIdFiscaleIvaIdCodice; }
            set
            {
                if (value != sCedenteIdFiscaleIvaIdCodice)
                {
                    sCedenteIdFiscaleIvaIdCodice = value;
                    RaisePropertyChanged("CedenteIdFiscaleIvaIdCodice");
                    
                    CedenteIdFiscaleIvaOCodiceFiscale = "";
                }
            }
        }
        public string CedenteCodiceFiscale
        {
            get { return sCedenteCodiceFiscale; }
            set
            {
                if (value != sCedenteCodiceFiscale)
                {
                    sCedenteCodiceFiscale = value;
                    RaisePropertyChanged("CedenteCodiceFiscale");
                    
                    CedenteIdFiscaleIvaOCodiceFiscale = "";
                }
            }
        }
        /// <summary>
        /// Same fallback as the buyer's: the IdPaese+IdCodice concatenation, or CodiceFiscale when
        /// that concatenation is empty.
        /// </summary>
        public string CedenteIdFiscaleIvaOCodiceFiscale
        {
            get
            {
                string s = CedenteIdFiscaleIvaIdPaese + CedenteIdFiscaleIvaIdCodice;
                if (String.IsNullOrEmpty(s)) s = CedenteCodiceFiscale;
                return s;
            }
            set
            {
                RaisePropertyChanged("CedenteIdFiscaleIvaOCodiceFiscale");
            }
        }
        public string CedenteDenominazione
        {
            get { return sCedenteDenominazione; }
            set
            {
                if (value != sCedenteDenominazione)
                {
                    sCedenteDenominazione = value;
                    RaisePropertyChanged("CedenteDenominazione");
                
                    CedenteDenominazioneOCognomeNome = "";
                }
            }
        }
        public string CedenteNome
        {
            get { return sCedenteNome; }
            set
            {
                if (value != sCedenteNome)
                {
                    sCedenteNome = value;
                    RaisePropertyChanged("CedenteNome");
                    
                    CedenteDenominazioneOCognomeNome = "";
                }
            }
        }
        public string CedenteCognome
        {
            get { return sCedenteCognome; }
            set
            {
                if (value != sCedenteCognome)
                {
                    sCedenteCognome = value;
                    RaisePropertyChanged("CedenteCognome");
                    
                    CedenteDenominazioneOCognomeNome = "";
                }
            }
        }

        /// <summary>
        /// Same rule as the buyer's: Denominazione, or "Cognome Nome" joined by one space even if
        /// both parts are null.
        /// </summary>
        public string CedenteDenominazioneOCognomeNome
        {
            get
            {
                string s = CedenteDenominazione;
                if (String.IsNullOrEmpty(CedenteDenominazione)) s = CedenteCognome + " " + CedenteNome;
                return s;
            }
            set
            {
                RaisePropertyChanged("CedenteDenominazioneOCognomeNome");
            }
        }

        public string CedenteSedeIndirizzo
        {
            get { return sCedenteSedeIndirizzo; }
            set
            {
                if(value != sCedenteSedeIndirizzo)
                {
                    sCedenteSedeIndirizzo = value;
                    RaisePropertyChanged("CedenteSedeIndirizzo");
                }
            }
        }
        public string CedenteSedeNumeroCivico
        {
            get { return sCedenteSedeNumeroCivico; }
            set
            {
                if (value != sCedenteSedeNumeroCivico)
                {
                    sCedenteSedeNumeroCivico = value;
                    RaisePropertyChanged("CedenteSedeNumeroCivico");
                }
            }
        }
        public string CedenteSedeCAP
        {
            get { return sCedenteSedeCAP; }
            set
            {
                if (value != sCedenteSedeCAP)
                {
                    sCedenteSedeCAP = value;
                    RaisePropertyChanged("CedenteSedeCAP");
                }
            }
        }
        public string CedenteSedeComune
        {
            get { return sCedenteSedeComune; }
            set
            {
                if (value != sCedenteSedeComune)
                {
                    sCedenteSedeComune = value;
                    RaisePropertyChanged("CedenteSedeComune");
                }
            }
        }
        public string CedenteSedeProvincia
        {
            get { return sCedenteSedeProvincia; }
            set
            {
                if (value != sCedenteSedeProvincia)
                {
                    sCedenteSedeProvincia = value;
                    RaisePropertyChanged("CedenteSedeProvincia");
                }
            }
        }
        public string CedenteSedeNazione
        {
            get { return sCedenteSedeNazione; }
            set 
            { 
                if (value != sCedenteSedeNazione) 
                {
                    sCedenteSedeNazione = value;
                    RaisePropertyChanged("CedenteSedeNazione");
                }
            }

        }

        public string DatiGeneraliDocumentoTipoDocumento
        {
            get { return sDatiGeneraliDocumentoTipoDocumento; }
            set
            {
                if (sDatiGeneraliDocumentoTipoDocumento != value)
                {
                    sDatiGeneraliDocumentoTipoDocumento = value;
                    RaisePropertyChanged("DatiGeneraliDocumentoTipoDocumento");
                }
            }
        }
        /// <summary>
        /// Exact, case-sensitive comparison with the raw code; re-raised by the handler whenever
        /// DatiGeneraliDocumentoTipoDocumento changes.
        /// </summary>
        public bool IsTipoDocumentoNotaCredito
        {
            get
            {
                return (DatiGeneraliDocumentoTipoDocumento == "TD04");
            }
            set
            {
                RaisePropertyChanged("IsTipoDocumentoNotaCredito");
            }
        }
        public string DatiGeneraliDocumentoDivisa
        {
            get { return sDatiGeneraliDocumentoDivisa; }
            set
            {
                if (sDatiGeneraliDocumentoDivisa != value)
                {
                    sDatiGeneraliDocumentoDivisa = value;
                    RaisePropertyChanged("DatiGeneraliDocumentoDivisa");
                }
            }
        }
        public DateTime? DatiGeneraliDocumentoData
        {
            get { return dDatiGeneraliDocumentoData; }
            set
            {
                if (value != dDatiGeneraliDocumentoData)
                {
                    dDatiGeneraliDocumentoData = value;
                    RaisePropertyChanged("DatiGeneraliDocumentoData");
                }
            }
        }
        public string DatiGeneraliDocumentoNumero
        {
            get { return sDatiGeneraliDocumentoNumero; }
            set
            {
                if (value != sDatiGeneraliDocumentoNumero)
                {
                    sDatiGeneraliDocumentoNumero = value;
                    RaisePropertyChanged("DatiGeneraliDocumentoNumero");
                }
            }
        }
        /// <summary>
        /// Stays false unless a BolloVirtuale element is present and reads "SI" in any letter case.
        /// </summary>
        public bool DatiGeneraliDocumentoBolloVirtuale
        {
            get { return bDatiGeneraliDocumentoBolloVirtuale; }
            set
            {
                if (bDatiGeneraliDocumentoBolloVirtuale != value)
                {
                    bDatiGeneraliDocumentoBolloVirtuale = value;
                    RaisePropertyChanged("DatiGeneraliDocumentoBolloVirtuale");
                }
            }
        }
        /// <summary>
        /// Null means no stamp amount; the loader turns a zero amount into null unless the stamp is
        /// virtual.
        /// </summary>
        public decimal? DatiGeneraliDocumentoImportoBollo
        {
            get { return nDatiGeneraliDocumentoImportoBollo; }
            set
            {
                if (nDatiGeneraliDocumentoImportoBollo != value)
                {
                    nDatiGeneraliDocumentoImportoBollo = value;
                    RaisePropertyChanged("DatiGeneraliDocumentoImportoBollo");
                }
            }
        }
        public decimal? DatiGeneraliImportoTotaleDocumento
        {
            get { return nDatiGeneraliImportoTotaleDocumento; }
            set
            {
                if (value != nDatiGeneraliImportoTotaleDocumento)
                {
                    nDatiGeneraliImportoTotaleDocumento = value;
                    RaisePropertyChanged("DatiGeneraliImportoTotaleDocumento");
                }
            }
        }

        /// <summary>
        /// Left as the last built value unless a reload resets it at the start of the CUP/CIG step.
        /// </summary>
        public string CodiceCUPCodiceCIGElenco
        {
            get { return sCodiceCUPCodiceCIGElenco; }
            set
            {
                if (sCodiceCUPCodiceCIGElenco != value)
                {
                    sCodiceCUPCodiceCIGElenco = value;
                    RaisePropertyChanged("CodiceCUPCodiceCIGElenco");
                }
            }
        }

        public decimal? DatiRiepilogoImponibileImportoTotale
        {
            get { return nDatiRiepilogoImponibileImportoTotale; }
            set
            {
                if (value != nDatiRiepilogoImponibileImportoTotale)
                {
                    nDatiRiepilogoImponibileImportoTotale = value;
                    RaisePropertyChanged("DatiRiepilogoImponibileImportoTotale");
                }
            }
        }
        public decimal? DatiRiepilogoImpostaTotale
        {
            get { return nDatiRiepilogoImpostaTotale; }
            set
            {
                if (value != nDatiRiepilogoImpostaTotale)
                {
                    nDatiRiepilogoImpostaTotale = value;
                    RaisePropertyChanged("DatiRiepilogoImpostaTotale");
                }
            }
        }
        /// <summary>
        /// Private setter used only by the constructor; loads change the contents, never the
        /// reference.
        /// </summary>
        public List<QFatturaElettronicaRigaDatiRiepilogo> RigheDatiRiepilogo
        {
            get { return righeDatiRiepilogo; }
            private set
            {
                if (righeDatiRiepilogo != value)
                {
                    righeDatiRiepilogo = value;
                    RaisePropertyChanged("RigheDatiRiepilogo");
                }
            }
        }
        public List<QFatturaElettronicaRigaDatiPagamento> RigheDatiPagamento
        {
            get { return righeDatiPagamento; }
            private set
            {
                if (righeDatiPagamento != value)
                {
                    righeDatiPagamento = value;
                    RaisePropertyChanged("RigheDatiPagamento");
                }
            }
        }
        /// <summary>
        /// Replaced only in the constructor, which hooks Attachments_CollectionChanged on the
        /// instance it creates.
        /// </summary>
        public ObservableCollection<string> Allegati
        {
            get { return allegati; }
            private set
            {
                if (allegati != value)
                {
                    allegati = value;
                    RaisePropertyChanged("Allegati");
                }
            }
        }
        /// <summary>
        /// Computed on each read; null collection or zero items gives false, and
        /// Attachments_CollectionChanged re-raises it when the count can change.
        /// </summary>
        public bool HasAllegati
        {
            get 
            {
                bool b = false;

                if (Allegati != null)  b = (Allegati.Count > 0);

                return b;
            }
            private set
            {
                RaisePropertyChanged("HasAllegati");
            }
        }

        public string NomeFileFattura
        {
            get { return sNomeFileFattura; }
            set
            {
                if (sNomeFileFattura != value)
                {
                    sNomeFileFattura = value;
                    RaisePropertyChanged("NomeFileFattura");
                }
            }
        }
        public string NomeFileFatturaIntermed
        {
            get { return sNomeFileFatturaIntermed; }
            set
            {
                if (sNomeFileFatturaIntermed != value)
                {
                    sNomeFileFatturaIntermed = value;
                    RaisePropertyChanged("NomeFileFatturaIntermed");
                }
            }
        }
        public DateTime? DataOraRicezione
        {
            get { return dDataOraRicezione; }
            set
            {
                if (value != dDataOraRicezione)
                {
                    dDataOraRicezione = value;
                    RaisePropertyChanged("DataOraRicezione");
                }
            }
        }
        public string Note
        {
            get { return sNote; }
            set 
            {
                if(value != sNote)
                {
                    sNote = value;
                    RaisePropertyChanged("Note");
                }
                }
        }

        public bool IsCreatedByUser
        {
            get 
            {
                return bIsCreatedByUser; 
            }
            set
            {
                if (value != bIsCreatedByUser)
                {
                    bIsCreatedByUser = value;
                    RaisePropertyChanged("IsCreatedByUser");
                }
            }
        }
        public bool HasToMove
        {
            get
            {
                return hasToMove;
            }
            set
            {
                if (value != hasToMove)
                {
                    hasToMove = value;
                    RaisePropertyChanged("HasToMove");
                }
            }
        }

        /// <summary>
        /// Protected setter: written by the invoice loaders only when the requested body exists.
        /// </summary>
        public int PosizioneFatturaInFile
        {
            get { return nPosizioneFatturaInFile; }
            protected set
            {
                if (nPosizioneFatturaInFile != value)
                {
                    nPosizioneFatturaInFile = value;
                    RaisePropertyChanged("PosizioneFatturaInFile");
                }
            }
        }
        public int NumeroFattureInFile
        {
            get { return nNumeroFattureInFile; }
            protected set
            {
                if (nNumeroFattureInFile != value)
                {
                    nNumeroFattureInFile = value;
                    RaisePropertyChanged("NumeroFattureInFile");
                }
            }
        }

        public bool NewEntry
        {
            get
            {
                return bNewEntry;
            }
            set
            {
                if (value != bNewEntry)
                {
                    bNewEntry = value;
                    RaisePropertyChanged("NewEntry");
                }
            }
        }

        public string IdGroup
        {
            get { return sIdGroup; }
            set
            {
                if (sIdGroup != value)
                {
                    sIdGroup = value;
                    RaisePropertyChanged("IdGroup");
                }
            }
        }

        /// <summary>
        /// Detaching from the old collection before attaching to the new one keeps Status tied to
        /// exactly the current collection and avoids double notifications.
        /// </summary>
        public ObservableCollection<QFatturaElettronica> Notifiche
        {
            get { return notifiche; }
            private set
            {
                if (notifiche != value)
                {
                    // Null-checked on both sides, so assigning null simply drops the handler.
                    if (notifiche != null) notifiche.CollectionChanged -= Notifiche_CollectionChanged;
                    notifiche = value;
                    if (notifiche != null) notifiche.CollectionChanged += Notifiche_CollectionChanged;

                    RaisePropertyChanged("Notifiche");
                }
            }
        }

        /// <summary>
        /// Not cached: every read runs GetStatus over all notifications, and the notification is
        /// raised only when the Notifiche collection itself changes.
        /// </summary>
        public QFatturaStatus Status
        {
            get
            {
                return GetStatus();
            }
            private set
            {
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// A recipient code of exactly six characters counts as PA; null is treated as empty,
        /// length 0, so false.
        /// </summary>
        public bool IsFatturaPA
        {
            get 
            {
                return (CodiceDestinatario ?? "").Length == 6;
            }
            // Value ignored; the handler writes false here to re-raise the flag when
            // CodiceDestinatario changes.
            set
            {
                RaisePropertyChanged("IsFatturaPA");
            }
        }

        /// <summary>
        /// Builds empty collections so the loaders can Clear and Add without null checks.
        /// </summary>
        public QFatturaElettronica()
        {
            RigheDatiRiepilogo = new List<QFatturaElettronicaRigaDatiRiepilogo>();
            RigheDatiPagamento = new List<QFatturaElettronicaRigaDatiPagamento>();
            Allegati = new ObservableCollection<string>();
            // Hooked before any load so filling Allegati from XML already re-raises HasAllegati.
            Allegati.CollectionChanged += Attachments_CollectionChanged;
            // Goes through the private setter, which also attaches Notifiche_CollectionChanged.
            Notifiche = new ObservableCollection<QFatturaElettronica>();

            IsCreatedByUser = false;

            // Subscribed last, so assignments made during construction do not trigger the
            // dependent-flag cascade; later ones, such as LoadXml in the chained constructors, do.
            PropertyChanged += QFatturaElettronica_PropertyChanged;
        }
        /// <summary>
        /// Loads body 0; the success flag returned by LoadXml is discarded, so callers must inspect
        /// the properties.
        /// </summary>
        public QFatturaElettronica(string sFilePath) : this()
        {
            LoadXml(sFilePath);
        }

        /// <summary>
        /// Loads the given zero-based body, without CUP/CIG list or payment rows; an index past the
        /// end leaves body fields at their defaults.
        /// </summary>
        public QFatturaElettronica(string sFilePath, int nFatturaElettronicaBodyIndex) : this()
        {
            LoadXml(sFilePath, nFatturaElettronicaBodyIndex);
        }

        /// <summary>
        /// Parses an ordinary-invoice root into the properties and returns true if no exception was
        /// thrown, even when the requested body index is beyond NumeroFattureInFile and no body
        /// field was read. The two flags enable the optional CUP/CIG list and payment rows.
        /// </summary>
        bool LoadXml_Fattura(XElement xRootElement, int nFatturaElettronicaBodyIndex
            , bool bLoadCodiceCUPCodiceCIGElenco, bool bLoadDatiPagamento)
        {
            bool b = false;

            //fai il parse dell'xml che è stato caricato
            try
            {
                XElement xFatturaElettronicaHeaderElement;
                XElement xFatturaElettronicaCedentePrestatoreElement;
                XElement xFatturaElettronicaCedentePrestatoreDatiAnagraficiElement;
                XElement xFatturaElettronicaCedentePrestatoreDatiAnagraficiIdFiscaleIvaElement;
                XElement xFatturaElettronicaCedentePrestatoreDatiAnagraficiAnagraficaElement;
                XElement xFatturaElettronicaCessionarioCommittenteElement;
                XElement xFatturaElettronicaCessionarioCommittenteDatiAnagraficiElement;
                XElement xFatturaElettronicaCessionarioCommittenteDatiAnagraficiIdFiscaleIvaElement;
                XElement xFatturaElettronicaCessionarioCommittenteDatiAnagraficiAnagraficaElement;

                XElement xQElement = null;
                
                // A missing versione attribute throws here and lands in the catch, so every
                // invoice file needs it.
                Versione = xRootElement.Attribute("versione").Value;
                //FatturaElettronicaHeader
                xFatturaElettronicaHeaderElement = xRootElement.Element("FatturaElettronicaHeader");
                //DatiTrasmissione
                XElement xDatiTrasmissione = xFatturaElettronicaHeaderElement.Element("DatiTrasmissione");

                // Optional values are assigned only when their element exists; an absent element
                // leaves the property with whatever an earlier load put there.
                xQElement = xDatiTrasmissione.Element("CodiceDestinatario");
                if (xQElement != null) CodiceDestinatario = xQElement.Value;

                xQElement = xDatiTrasmissione.Element("PECDestinatario");
                if (xQElement != null) PecDestinatario = xQElement.Value;

                //CedentePrestatore
                xFatturaElettronicaCedentePrestatoreElement = xFatturaElettronicaHeaderElement.Element("CedentePrestatore");
                //CedentePrestatore.DatiAnagrafici
                xFatturaElettronicaCedentePrestatoreDatiAnagraficiElement = xFatturaElettronicaCedentePrestatoreElement.Element("DatiAnagrafici");
                //CedentePrestatore.DatiAnagrafici.IdFiscaleIVA
                xFatturaElettronicaCedentePrestatoreDatiAnagraficiIdFiscaleIvaElement = 
                    xFatturaElettronicaCedentePrestatoreDatiAnagraficiElement.Element("IdFiscaleIVA");

                xQElement = null;
                // IdFiscaleIVA is optional and guarded, while DatiAnagrafici, Anagrafica and Sede
                // are dereferenced directly, so their absence throws and the load returns false.
                if (xFatturaElettronicaCedentePrestatoreDatiAnagraficiIdFiscaleIvaElement != null) 
                    xQElement = xFatturaElettronicaCedentePrestatoreDatiAnagraficiIdFiscaleIvaElement.Element("IdPaese");
                if (xQElement != null)  CedenteIdFiscaleIvaIdPaese = xQElement.Value;

                xQElement = null;
                if (xFatturaElettronicaCedentePrestatoreDatiAnagraficiIdFiscaleIvaElement != null) 
                    xQElement = xFatturaElettronicaCedentePrestatoreDatiAnagraficiIdFiscaleIvaElement.Element("IdCodice");
                if (xQElement != null) CedenteIdFiscaleIvaIdCodice = xQElement.Value;

                //CedentePrestatore.DatiAnagrafici.CodiceFiscale
                xQElement = xFatturaElettronicaCedentePrestatoreDatiAnagraficiElement.Element("CodiceFiscale");
                // Read independently of IdFiscaleIVA; the combined identifier property decides
                // which one is shown.
                if (xQElement != null) CedenteCodiceFiscale = xQElement.Value;

                //CedentePrestatore.DatiAnagrafici.Anagrafica
                xFatturaElettronicaCedentePrestatoreDatiAnagraficiAnagraficaElement =
                    xFatturaElettronicaCedentePrestatoreDatiAnagraficiElement.Element("Anagrafica");
                //CedentePrestatore.DatiAnagrafici.Anagrafica.Denominazione
                xQElement = xFatturaElettronicaCedentePrestatoreDatiAnagraficiAnagraficaElement.Element("Denominazione");
                // Each name setter also re-raises CedenteDenominazioneOCognomeNome.
                if (xQElement != null) CedenteDenominazione = xQElement.Value;
                //CedentePrestatore.DatiAnagrafici.Anagrafica.Nome
                xQElement = xFatturaElettronicaCedentePrestatoreDatiAnagraficiAnagraficaElement.Element("Nome");
                if (xQElement != null) CedenteNome = xQElement.Value;
                //CedentePrestatore.DatiAnagrafici.Anagrafica.Cognome
                xQElement = xFatturaElettronicaCedentePrestatoreDatiAnagraficiAnagraficaElement.Element("Cognome");
                if (xQElement != null) CedenteCognome = xQElement.Value;

                //CedentePrestatore.Sede
                XElement xCedentePrestatoreSede = xFatturaElettronicaCedentePrestatoreElement.Element("Sede");
                
                //CedentePrestatore.Sede.Indirizzo
                xQElement = xCedentePrestatoreSede.Element("Indirizzo");
                // Sede is required by the code: a missing Sede makes this line throw.
                if (xQElement != null) CedenteSedeIndirizzo = xQElement.Value;

                //CedentePrestatore.Sede.NumeroCivico
                xQElement = xCedentePrestatoreSede.Element("NumeroCivico");
                if (xQElement != null) CedenteSedeNumeroCivico = xQElement.Value;
            
                //CedentePrestatore.Sede.CAP
                xQElement = xCedentePrestatoreSede.Element("CAP");
                if (xQElement != null) CedenteSedeCAP = xQElement.Value;
            
                //CedentePrestatore.Sede.Comune
                xQElement = xCedentePrestatoreSede.Element("Comune");
                if (xQElement != null) CedenteSedeComune = xQElement.Value;
            
                //CedentePrestatore.Sede.Provincia
                xQElement = xCedentePrestatoreSede.Element("Provincia");
                if (xQElement != null) CedenteSedeProvincia = xQElement.Value;
            
                //CedentePrestatore.Sede.Nazione
                xQElement = xCedentePrestatoreSede.Element("Nazione");
                if (xQElement != null) CedenteSedeNazione = xQElement.Value;

                //CessionarioCommittente
                xFatturaElettronicaCessionarioCommittenteElement = xFatturaElettronicaHeaderElement.Element("CessionarioCommittente");
                //CessionarioCommittente.DatiAnagrafici
                xFatturaElettronicaCessionarioCommittenteDatiAnagraficiElement = 
                    xFatturaElettronicaCessionarioCommittenteElement.Element("DatiAnagrafici");
                //CessionarioCommittente.DatiAnagrafici.IdFiscaleIVA
                xFatturaElettronicaCessionarioCommittenteDatiAnagraficiIdFiscaleIvaElement =
                    xFatturaElettronicaCessionarioCommittenteDatiAnagraficiElement.Element("IdFiscaleIVA");

                // The buyer block mirrors the seller block, except that no address is read.
                xQElement = null;
                if (xFatturaElettronicaCessionarioCommittenteDatiAnagraficiIdFiscaleIvaElement != null)
                    xQElement = xFatturaElettronicaCessionarioCommittenteDatiAnagraficiIdFiscaleIvaElement.Element("IdPaese");
                if (xQElement != null) CessionarioIdFiscaleIvaIdPaese = xQElement.Value;

                xQElement = null;
                if (xFatturaElettronicaCessionarioCommittenteDatiAnagraficiIdFiscaleIvaElement != null)
                    xQElement = xFatturaElettronicaCessionarioCommittenteDatiAnagraficiIdFiscaleIvaElement.Element("IdCodice");
                if (xQElement != null) CessionarioIdFiscaleIvaIdCodice = xQElement.Value;

                //CessionarioCommittente.DatiAnagrafici.CodiceFiscale
                xQElement = xFatturaElettronicaCessionarioCommittenteDatiAnagraficiElement.Element("CodiceFiscale");
                if (xQElement != null) CessionarioCodiceFiscale = xQElement.Value;

                //CessionarioCommittente.DatiAnagrafici.Anagrafica
                xFatturaElettronicaCessionarioCommittenteDatiAnagraficiAnagraficaElement = 
                    xFatturaElettronicaCessionarioCommittenteDatiAnagraficiElement.Element("Anagrafica");
                //CessionarioCommittente.DatiAnagrafici.Anagrafica.Denominazione
                xQElement = xFatturaElettronicaCessionarioCommittenteDatiAnagraficiAnagraficaElement.Element("Denominazione");
                // Anagrafica is dereferenced without a null check, so a buyer without it fails the
                // whole load.
                if (xQElement != null) CessionarioDenominazione = xQElement.Value;
                //CessionarioCommittente.DatiAnagrafici.Anagrafica.Nome
                xQElement = xFatturaElettronicaCessionarioCommittenteDatiAnagraficiAnagraficaElement.Element("Nome");
                if (xQElement != null) CessionarioNome = xQElement.Value;
                //CessionarioCommittente.DatiAnagrafici.Anagrafica.Cognome
                xQElement = xFatturaElettronicaCessionarioCommittenteDatiAnagraficiAnagraficaElement.Element("Cognome");
                if (xQElement != null) CessionarioCognome = xQElement.Value;

                //FatturaElettronicaBody
                var xFatturaElettronicaBodyCollection = xRootElement.Elements("FatturaElettronicaBody").ToList();
                
                //NumeroFattureInFile
                NumeroFattureInFile = xFatturaElettronicaBodyCollection.Count;

                //Per caricare il body in questione deve esistere
                if (NumeroFattureInFile > nFatturaElettronicaBodyIndex)
                {
                    //PosizioneFatturaInFile
                    PosizioneFatturaInFile = nFatturaElettronicaBodyIndex;

                    //xFatturaElettronicaBody
                    XElement xFatturaElettronicaBody = xFatturaElettronicaBodyCollection[nFatturaElettronicaBodyIndex];

                    //xFatturaElettronicaBody.DatiGenerali
                    XElement xFatturaElettronicaDatiGenerali = xFatturaElettronicaBody.Element("DatiGenerali");

                    //xFatturaElettronicaBody.DatiGenerali.DatiGeneraliDocumento
                    XElement xFatturaElettronicaDatiGeneraliDatiGeneraliDocumento = xFatturaElettronicaDatiGenerali.Element("DatiGeneraliDocumento");
                    
                    //DatiGeneraliDocumentoTipoDocumento
                    xQElement = xFatturaElettronicaDatiGeneraliDatiGeneraliDocumento.Element("TipoDocumento");
                    // Reached only when the requested body exists: for a two-body file, index 1
                    // reads the second body and index 2 skips this block, yet still returns true.
                    if (xQElement != null) DatiGeneraliDocumentoTipoDocumento = xQElement.Value;
            
                    //DatiGeneraliDocumentoDivisa
                    xQElement = xFatturaElettronicaDatiGeneraliDatiGeneraliDocumento.Element("Divisa");
                    if (xQElement != null) DatiGeneraliDocumentoDivisa = xQElement.Value;

                    //DatiGeneraliDocumentoData
                    xQElement = xFatturaElettronicaDatiGeneraliDatiGeneraliDocumento.Element("Data");
                    // An empty or whitespace Data is skipped, leaving the previous date in place.
                    if (xQElement != null)
                    {
                        string s = xQElement.Value;
                        if (!String.IsNullOrWhiteSpace(s))
                        {
                            // DateTime.Parse uses the current culture, and .Date keeps only the
                            // calendar day.
                            DateTime d = DateTime.Parse(s);
                            DatiGeneraliDocumentoData = d.Date;
                        }
                    }

                    //DatiGeneraliDocumentoNumero
                    xQElement = xFatturaElettronicaDatiGeneraliDatiGeneraliDocumento.Element("Numero");
                    if (xQElement != null) DatiGeneraliDocumentoNumero = xQElement.Value;

            
                    //DatiGeneraliDocumentoBolloVirtuale
                    //DatiGeneraliDocumentoImportoBollo
                    XElement xFatturaElettronicaDatiGeneraliDatiGeneraliDocumentoDatiBollo = 
                        xFatturaElettronicaDatiGeneraliDatiGeneraliDocumento.Element("DatiBollo");
                    // DatiBollo is optional; when absent, both stamp properties keep their
                    // previous values.
                    if (xFatturaElettronicaDatiGeneraliDatiGeneraliDocumentoDatiBollo != null)
                    {
                        xQElement = xFatturaElettronicaDatiGeneraliDatiGeneraliDocumentoDatiBollo.Element("BolloVirtuale");
                        // ToUpper makes "si", "Si" and "SI" all true; any other text gives false.
                        if (xQElement != null) 
                            DatiGeneraliDocumentoBolloVirtuale = xQElement.Value.ToUpper() == "SI";

                        xQElement = xFatturaElettronicaDatiGeneraliDatiGeneraliDocumentoDatiBollo.Element("ImportoBollo");
                        if (xQElement != null)
                        {
                            string s = xQElement.Value;
                            if (!String.IsNullOrWhiteSpace(s)) {
                                // Parsed with invariant culture, so "2.00" is two; a comma-decimal
                                // like "2,00" throws and fails the load.
                                DatiGeneraliDocumentoImportoBollo =
                                    decimal.Parse(s, CultureInfo.InvariantCulture);

                                // A zero amount on a non-virtual stamp becomes null: "0.00" with
                                // BolloVirtuale absent or "NO" is stored as null, while "0.00"
                                // with "SI" stays 0.
                                if(!DatiGeneraliDocumentoBolloVirtuale)
                                {
                                    if(DatiGeneraliDocumentoImportoBollo==0)
                                        DatiGeneraliDocumentoImportoBollo=null;
                                }
                            }
                        }
                    }

                    //DatiGeneraliImportoTotaleDocumento
                    xQElement = xFatturaElettronicaDatiGeneraliDatiGeneraliDocumento.Element("ImportoTotaleDocumento");
                    // Required order: TipoDocumento is read above, so the credit-note check below
                    // sees this file's type.
                    if (xQElement != null)
                    {
                        string s = xQElement.Value;
                        if (!String.IsNullOrWhiteSpace(s))
                        {
                            DatiGeneraliImportoTotaleDocumento =
                                decimal.Parse(s, CultureInfo.InvariantCulture);
                            // For TD04 the sign is flipped after parsing, so "122.00" becomes
                            // -122.00; other types keep the parsed sign.
                            if(IsTipoDocumentoNotaCredito)
                            {
                                DatiGeneraliImportoTotaleDocumento =
                                    (DatiGeneraliImportoTotaleDocumento==null) ? null :
                                    -DatiGeneraliImportoTotaleDocumento;
                            }
                        }
                    }

                    //DatiOrdineAcquisto, DatiContratto, DatiConvenzione, DatiRicezione, DatiFattureCollegate
                    CodiceCUPCodiceCIGElenco = "";
                    // The list is reset to empty even when not requested, so a reload without the
                    // flag clears an earlier list. Sections are appended in this fixed order, one
                    // space apart.
                    if (bLoadCodiceCUPCodiceCIGElenco)
                    {
                        // Each section string is appended after a space and trimmed, so empty
                        // sections add nothing. For example, DatiOrdineAcquisto with CodiceCUP
                        // "A1" and CodiceCIG "B2" plus DatiContratto with CodiceCIG "C3" end as
                        // "CUP: A1 CIG: B2 CIG: C3".
                        CodiceCUPCodiceCIGElenco = (CodiceCUPCodiceCIGElenco + " " + GetCodiceCUPCodiceCIGElencoPerTipoDocumento(xFatturaElettronicaDatiGenerali,
                            "DatiOrdineAcquisto")).Trim();
                        CodiceCUPCodiceCIGElenco = (CodiceCUPCodiceCIGElenco + " " + GetCodiceCUPCodiceCIGElencoPerTipoDocumento(xFatturaElettronicaDatiGenerali,
                            "DatiContratto")).Trim();
                        CodiceCUPCodiceCIGElenco = (CodiceCUPCodiceCIGElenco + " " + GetCodiceCUPCodiceCIGElencoPerTipoDocumento(xFatturaElettronicaDatiGenerali,
                            "DatiConvenzione")).Trim();
                        CodiceCUPCodiceCIGElenco = (CodiceCUPCodiceCIGElenco + " " + GetCodiceCUPCodiceCIGElencoPerTipoDocumento(xFatturaElettronicaDatiGenerali,
                            "DatiRicezione")).Trim();
                        CodiceCUPCodiceCIGElenco = (CodiceCUPCodiceCIGElenco + " " + GetCodiceCUPCodiceCIGElencoPerTipoDocumento(xFatturaElettronicaDatiGenerali,
                            "DatiFattureCollegate")).Trim();
                    }

                    //xFatturaElettronicaBody.DatiBeniServizi
                    XElement xFatturaElettronicaDatiBeniServizi = xFatturaElettronicaBody.Element("DatiBeniServizi");
                    // DatiBeniServizi is dereferenced without a check; a body lacking it throws
                    // and fails the load.
                    IEnumerable<XElement> xDatiRiepilogoCollection = xFatturaElettronicaDatiBeniServizi.Elements("DatiRiepilogo");

                    //I totali vengono calcolati in base a quelli per riepilogo
                    DatiRiepilogoImponibileImportoTotale = 0;
                    // Both totals restart at 0 so the sums below start clean, even after a failed
                    // load left them null.
                    DatiRiepilogoImpostaTotale = 0;

                    // Cleared before refilling, so loading twice does not duplicate rows.
                    RigheDatiRiepilogo.Clear();
                
                    //Per ogni Dati Riepilogo aggiunge una riga nella lista di controllo
                    foreach (XElement xDatiRiepilogo in xDatiRiepilogoCollection)
                    {
                        // The row is added before its fields are parsed, so a parse exception
                        // leaves a partial row in the list.
                        QFatturaElettronicaRigaDatiRiepilogo riga = new QFatturaElettronicaRigaDatiRiepilogo();
                        RigheDatiRiepilogo.Add(riga);

                        XElement xElement = null;

                        //Caricamento dati dentro alla riga
                        xElement = xDatiRiepilogo.Element("AliquotaIVA");
                        // A present but blank AliquotaIVA becomes 0; an absent element leaves the
                        // row's default.
                        if (xElement != null)
                        {
                            string a = xElement.Value;
                            decimal d = 0;
                            if(!String.IsNullOrWhiteSpace(a))
                            {
                                d = decimal.Parse(a, CultureInfo.InvariantCulture);
                            }
                            riga.AliquotaIVA = d;
                        }

                        xElement = xDatiRiepilogo.Element("Natura");
                        if (xElement != null) riga.Natura = xElement.Value;

                        xElement = xDatiRiepilogo.Element("ImponibileImporto");
                        if (xElement != null)
                        {
                            string a = xElement.Value;
                            decimal d = 0;
                            if (!String.IsNullOrWhiteSpace(a))
                            {
                                d = decimal.Parse(a, CultureInfo.InvariantCulture);
                            }
                            riga.ImponibileImporto = d;

                            // Running sum: rows with ImponibileImporto 100.00 and 50.00 give
                            // 150.00; absent elements add nothing.
                            DatiRiepilogoImponibileImportoTotale += d;
                        }

                        xElement = xDatiRiepilogo.Element("Imposta");
                        if(xElement!=null)
                        {
                            string a = xElement.Value;
                            decimal d = 0;
                            if (!String.IsNullOrWhiteSpace(a))
                            {
                                d = decimal.Parse(a, CultureInfo.InvariantCulture);
                            }
                            riga.Imposta = d;

                            // Imposta is summed the same way: 22.00 plus 11.00 gives 33.00.
                            DatiRiepilogoImpostaTotale += d;
                        }

                        xElement = xDatiRiepilogo.Element("EsigibilitaIVA");
                        if (xElement != null) riga.EsigibilitaIVA = xElement.Value;
                    }

                    // Only the two totals are negated for TD04; each row keeps the sign it has in
                    // the file, so rows 100.00 and 22.00 give totals -100.00 and -22.00.
                    if (IsTipoDocumentoNotaCredito)
                    {
                        DatiRiepilogoImponibileImportoTotale =
                            (DatiRiepilogoImponibileImportoTotale == null) ? null :
                            -DatiRiepilogoImponibileImportoTotale;
                        DatiRiepilogoImpostaTotale =
                            (DatiRiepilogoImpostaTotale == null) ? null :
                            -DatiRiepilogoImpostaTotale;
                    }

                    // Payment rows are touched only when requested; otherwise the list keeps
                    // whatever an earlier load put in it.
                    if (bLoadDatiPagamento)
                    {
                        RigheDatiPagamento.Clear();

                        // One row per DettaglioPagamento across every DatiPagamento block, in
                        // document order: two blocks with two details each give four rows.
                        foreach (XElement xDatiPagamento in xFatturaElettronicaBody.Elements("DatiPagamento")) {
                            foreach (XElement xDettaglioPagamento in xDatiPagamento.Elements("DettaglioPagamento")) {
                                QFatturaElettronicaRigaDatiPagamento rigaDatiPag = new QFatturaElettronicaRigaDatiPagamento();
                                RigheDatiPagamento.Add(rigaDatiPag);

                                XElement xElement = null;
                                
                                xElement = xDettaglioPagamento.Element("ModalitaPagamento");
                                if (xElement != null) rigaDatiPag.ModalitaPagamento = xElement.Value;

                                xElement = xDettaglioPagamento.Element("DataScadenzaPagamento");
                                if (xElement != null)
                                {
                                    string a = xElement.Value;
                                    if (!String.IsNullOrWhiteSpace(a))
                                    {
                                        // A blank due date leaves the row's DataScadenzaPagamento
                                        // at its default; a filled one is parsed with the current
                                        // culture and trimmed to the day.
                                        rigaDatiPag.DataScadenzaPagamento = DateTime.Parse(a).Date;
                                    }
                                }

                                xElement = xDettaglioPagamento.Element("ImportoPagamento");
                                if (xElement != null)
                                {
                                    string a = xElement.Value;
                                    decimal d = 0;
                                    if (!String.IsNullOrWhiteSpace(a))
                                    {
                                        d = decimal.Parse(a, CultureInfo.InvariantCulture);
                                    }
                                    // A present but blank ImportoPagamento is stored as 0.
                                    rigaDatiPag.ImportoPagamento = d;
                                }

                                xElement = xDettaglioPagamento.Element("IBAN");
                                if (xElement != null) rigaDatiPag.IBAN = xElement.Value;

                                xElement = xDettaglioPagamento.Element("IstitutoFinanziario");
                                if (xElement != null) rigaDatiPag.IstitutoFinanziario = xElement.Value;

                                xElement = xDettaglioPagamento.Element("ABI");
                                if (xElement != null) rigaDatiPag.ABI = xElement.Value;

                                xElement = xDettaglioPagamento.Element("CAB");
                                if (xElement != null) rigaDatiPag.CAB = xElement.Value;

                                xElement = xDettaglioPagamento.Element("BIC");
                                if (xElement != null) rigaDatiPag.BIC = xElement.Value;
                            }
                        }

                    }

                    //Caricamento dati Allegati
                    //Come visualizza Xmlspy (mi pare...) gli allegati sono tutti dentro alla fattura quindi venivano
                    //raddoppiati solo se veniva ri-invocato il metodo
                    Allegati.Clear();

                    // Only NomeAttachment is copied; the embedded content is read later by
                    // GetAttachment.
                    List<XElement> xAllegatiCollection = new List<XElement>(xFatturaElettronicaBody.Elements("Allegati"));
                    foreach (XElement xAllegati in xAllegatiCollection)
                    {
                        XElement xElement = null;

                        xElement = xAllegati.Element("NomeAttachment");
                        // An Allegati block without NomeAttachment adds nothing, so the name count
                        // can be lower than the block count.
                        if (xElement != null) Allegati.Add(xElement.Value);
                    }

                }

                //non ha lanciato eccezioni
                b = true;
            }
            catch (Exception)
            {
                // Only these fields are reset; seller, buyer, type, bollo and row data keep
                // whatever was parsed before the exception.
                Versione = "";
                //comunque resettiamo (nel caso di errore potrebbero rimanere valori errati)
                DatiGeneraliDocumentoData = null;
                DatiGeneraliDocumentoNumero = null;
                DatiGeneraliImportoTotaleDocumento = null;
                DatiRiepilogoImponibileImportoTotale = null;
                DatiRiepilogoImpostaTotale = null;
                Allegati.Clear();

                b = false;
            }

            return b;
        }
        /// <summary>
        /// Parses a simplified-invoice root, where seller fields sit directly under
        /// CedentePrestatore and buyer fields under IdentificativiFiscali and
        /// AltriDatiIdentificativi. It reads no address, type, amounts, riepilogo, CUP/CIG or
        /// payments, and returns true unless an exception was thrown.
        /// </summary>
        bool LoadXml_FatturaSemplificata(XElement xRootElement, int nFatturaElettronicaBodyIndex)
        {
            bool b = false;

            //fai il parse dell'xml che è stato caricato
            try
            {
                XElement xFatturaElettronicaHeaderElement;
                XElement xFatturaElettronicaCedentePrestatoreElement;
                XElement xFatturaElettronicaCessionarioCommittenteElement;
                XElement xFatturaElettronicaCessionarioCommittenteIdentificativiFiscaliElement;
                XElement xFatturaElettronicaCessionarioCommittenteAltriDatiIdentificativiElement;

                XElement xQElement = null;

                // Same required versione attribute and DatiTrasmissione handling as the ordinary
                // loader.
                Versione = xRootElement.Attribute("versione").Value;
                //FatturaElettronicaHeader
                xFatturaElettronicaHeaderElement = xRootElement.Element("FatturaElettronicaHeader");
                //DatiTrasmissione
                XElement xDatiTrasmissione = xFatturaElettronicaHeaderElement.Element("DatiTrasmissione");

                xQElement = xDatiTrasmissione.Element("CodiceDestinatario");
                if (xQElement != null) CodiceDestinatario = xQElement.Value;

                xQElement = xDatiTrasmissione.Element("PECDestinatario");
                if (xQElement != null) PecDestinatario = xQElement.Value;

                //CedentePrestatore
                xFatturaElettronicaCedentePrestatoreElement = xFatturaElettronicaHeaderElement.Element("CedentePrestatore");

                //CedentePrestatore.IdFiscaleIVA
                XElement xFatturaElettronicaCedentePrestatoreIdFiscaleIvaElement =
                    xFatturaElettronicaCedentePrestatoreElement.Element("IdFiscaleIVA");

                xQElement = null;
                // IdFiscaleIVA is optional here too; the other buyer containers are not.
                if (xFatturaElettronicaCedentePrestatoreIdFiscaleIvaElement != null)
                    xQElement = xFatturaElettronicaCedentePrestatoreIdFiscaleIvaElement.Element("IdPaese");
                if (xQElement != null) CedenteIdFiscaleIvaIdPaese = xQElement.Value;

                xQElement = null;
                if (xFatturaElettronicaCedentePrestatoreIdFiscaleIvaElement != null)
                    xQElement = xFatturaElettronicaCedentePrestatoreIdFiscaleIvaElement.Element("IdCodice");
                if (xQElement != null) CedenteIdFiscaleIvaIdCodice = xQElement.Value;

                //CedentePrestatore.CodiceFiscale
                xQElement = xFatturaElettronicaCedentePrestatoreElement.Element("CodiceFiscale");
                // Seller code and names are read straight from CedentePrestatore, without an
                // Anagrafica level.
                if (xQElement != null) CedenteCodiceFiscale = xQElement.Value;

                //CedentePrestatore.Denominazione
                xQElement = xFatturaElettronicaCedentePrestatoreElement.Element("Denominazione");
                if (xQElement != null) CedenteDenominazione = xQElement.Value;

                //CedentePrestatore.Nome
                xQElement = xFatturaElettronicaCedentePrestatoreElement.Element("Nome");
                if (xQElement != null) CedenteNome = xQElement.Value;

                //CedentePrestatore.Cognome
                xQElement = xFatturaElettronicaCedentePrestatoreElement.Element("Cognome");
                if (xQElement != null) CedenteCognome = xQElement.Value;

                //CessionarioCommittente
                xFatturaElettronicaCessionarioCommittenteElement = xFatturaElettronicaHeaderElement.Element("CessionarioCommittente");
                //CessionarioCommittente.IdentificativiFiscali
                xFatturaElettronicaCessionarioCommittenteIdentificativiFiscaliElement =
                    xFatturaElettronicaCessionarioCommittenteElement.Element("IdentificativiFiscali");
                //CessionarioCommittente.IdentificativiFiscali.IdFiscaleIVA
                XElement xFatturaElettronicaCessionarioCommittenteIdentificativiFiscaliIdFiscaleIvaElement =
                    xFatturaElettronicaCessionarioCommittenteIdentificativiFiscaliElement.Element("IdFiscaleIVA");

                // Buyer VAT parts are read under IdentificativiFiscali/IdFiscaleIVA, guarded like
                // the seller's.
                xQElement = null;
                if (xFatturaElettronicaCessionarioCommittenteIdentificativiFiscaliIdFiscaleIvaElement != null)
                    xQElement = xFatturaElettronicaCessionarioCommittenteIdentificativiFiscaliIdFiscaleIvaElement.Element("IdPaese");
                if (xQElement != null) CessionarioIdFiscaleIvaIdPaese = xQElement.Value;

                xQElement = null;
                if (xFatturaElettronicaCessionarioCommittenteIdentificativiFiscaliIdFiscaleIvaElement != null)
                    xQElement = xFatturaElettronicaCessionarioCommittenteIdentificativiFiscaliIdFiscaleIvaElement.Element("IdCodice");
                if (xQElement != null) CessionarioIdFiscaleIvaIdCodice = xQElement.Value;

                //CessionarioCommittente.IdentificativiFiscali.CodiceFiscale
                xQElement = xFatturaElettronicaCessionarioCommittenteIdentificativiFiscaliElement.Element("CodiceFiscale");
                // IdentificativiFiscali itself is dereferenced unchecked, so its absence fails the
                // load.
                if (xQElement != null) CessionarioCodiceFiscale = xQElement.Value;

                //CessionarioCommittente.AltriDatiIdentificativi
                xFatturaElettronicaCessionarioCommittenteAltriDatiIdentificativiElement =
                    xFatturaElettronicaCessionarioCommittenteElement.Element("AltriDatiIdentificativi");
                
                //CessionarioCommittente.AltriDatiIdentificativi.Denominazione
                xQElement = xFatturaElettronicaCessionarioCommittenteAltriDatiIdentificativiElement.Element("Denominazione");
                // AltriDatiIdentificativi is required by the code; without it this line throws.
                if (xQElement != null) CessionarioDenominazione = xQElement.Value;

                //CessionarioCommittente.AltriDatiIdentificativi.Nome
                xQElement = xFatturaElettronicaCessionarioCommittenteAltriDatiIdentificativiElement.Element("Nome");
                if (xQElement != null) CessionarioNome = xQElement.Value;

                //CessionarioCommittente.AltriDatiIdentificativi.Cognome
                xQElement = xFatturaElettronicaCessionarioCommittenteAltriDatiIdentificativiElement.Element("Cognome");
                if (xQElement != null) CessionarioCognome = xQElement.Value;

                //FatturaElettronicaBody
                var xFatturaElettronicaBodyCollection = xRootElement.Elements("FatturaElettronicaBody").ToList();

                //NumeroFattureInFile
                NumeroFattureInFile = xFatturaElettronicaBodyCollection.Count;

                //Per caricare il body in questione deve esistere
                if (NumeroFattureInFile > nFatturaElettronicaBodyIndex)
                {
                    //PosizioneFatturaInFile
                    PosizioneFatturaInFile = nFatturaElettronicaBodyIndex;

                    //xFatturaElettronicaBody
                    XElement xFatturaElettronicaBody = xFatturaElettronicaBodyCollection[nFatturaElettronicaBodyIndex];

                    //xFatturaElettronicaBody.DatiGenerali.DatiGeneraliDocumento
                    XElement xFatturaElettronicaDatiGeneraliDatiGeneraliDocumento =
                        xFatturaElettronicaBody.Element("DatiGenerali").Element(
                        "DatiGeneraliDocumento");

                    //DatiGeneraliDocumentoData
                    xQElement = xFatturaElettronicaDatiGeneraliDatiGeneraliDocumento.Element("Data");
                    // Body selection follows the same rule as the ordinary loader: the index must
                    // be below NumeroFattureInFile, else the body is skipped and the load still
                    // succeeds.
                    if (xQElement != null)
                    {
                        string s = xQElement.Value;
                        if (!String.IsNullOrWhiteSpace(s))
                        {
                            // Same parsing as the ordinary loader: current culture, time dropped.
                            DatiGeneraliDocumentoData = DateTime.Parse(s).Date;
                        }
                    }

                    //DatiGeneraliDocumentoNumero
                    xQElement = xFatturaElettronicaDatiGeneraliDatiGeneraliDocumento.Element("Numero");
                    if (xQElement != null) DatiGeneraliDocumentoNumero = xQElement.Value;

                    //Allegati
                    //Caricamento dati Allegati
                    //Come visualizza Xmlspy (mi pare...) gli allegati sono tutti dentro alla fattura quindi venivano
                    //raddoppiati solo se veniva ri-invocato il metodo
                    Allegati.Clear();

                    List<XElement> xAllegatiCollection = new List<XElement>(xFatturaElettronicaBody.Elements("Allegati"));
                    foreach (XElement xAllegati in xAllegatiCollection)
                    {
                        XElement xElement = null;
                        xElement = xAllegati.Element("NomeAttachment");
                        if (xElement != null) Allegati.Add(xElement.Value);
                    }

                }

                //non ha lanciato eccezioni
                b = true;
            }
            catch (Exception)
            {
                // Also resets DatiGeneraliImportoTotaleDocumento, which this loader never reads,
                // so a failed reload clears a total left by an earlier ordinary load.
                Versione = "";
                //comunque resettiamo (nel caso di errore potrebbero rimanere valori errati)
                DatiGeneraliDocumentoData = null;
                DatiGeneraliDocumentoNumero = null;
                DatiGeneraliImportoTotaleDocumento = null;
                Allegati.Clear();

                b = false;
            }


                return b;
        }

        /// <summary>
        /// Reads a notification in the schema whose owner is SdI; its version comes from the root
        /// namespace, so success means the helper recognised that namespace and nothing threw.
        /// </summary>
        bool LoadXml_Notifica(XElement xRootElement, XNamespace xRootNamespace)
        {
            bool b = false;

            //fai il parse dell'xml che è stato caricato
            try
            {
                // A namespace the helper does not map yields a blank version, which makes the
                // method return false below.
                Versione = 
                    QFatturaElettronicaHelper.GetVersionFromNamespace(xRootNamespace);

                XElement xElement = null;

                xElement = xRootElement.Element("NomeFile");
                // The same NomeFile fills both names, so lookups by either name find this
                // notification.
                if (xElement != null)
                {
                    NomeFileFattura = xElement.Value;
                    NomeFileFatturaIntermed = xElement.Value;
                }

                xElement = xRootElement.Element("DataOraRicezione");
                if (xElement != null)
                {
                    string s = xElement.Value;
                    if (!String.IsNullOrWhiteSpace(s))
                    {
                        // Parsed with the current culture and kept with its time part, unlike the
                        // invoice dates.
                        DataOraRicezione = DateTime.Parse(s);
                    }
                }

                // Elements read above do not affect the result; only the version decides it.
                b = !String.IsNullOrWhiteSpace(Versione);
            }
            catch
            {
                Versione = "";

                b = false;
            }

            return b;
        }

        /// <summary>
        /// The namespace argument is not passed on; the loader works from the root element,
        /// FileName and MessageType.
        /// </summary>
        bool LoadXml_NotificaIntermed(XElement xRootElement, XNamespace xRootNamespace)
        {
            return LoadXml_NotificaIntermed_Digithera(xRootElement);
        }

        /// <summary>
        /// Derives the invoice name from markers in FileName, so LoadXml must set FileName and
        /// MessageType before calling it. The version is the constant "0", so it returns true
        /// unless something throws.
        /// </summary>
        bool LoadXml_NotificaIntermed_Digithera(XElement xRootElement)
        {
            bool b = false;

            //fai il parse dell'xml che è stato caricato
            try
            {
                Versione = "0";

                // Both names restart empty; message types with no marker rule keep them empty.
                NomeFileFattura = "";
                NomeFileFatturaIntermed = "";

                XElement xElement = null;

                xElement = xRootElement.Element("timestamp");
                if (xElement != null)
                {
                    // The helper converts the timestamp text; when it gives a value, the value is
                    // shifted to local time.
                    DataOraRicezione = QFatturaElettronicaHelper.TimestampToDateTime(xElement.Value);
                    if (DataOraRicezione != null)
                    {
                        DateTime d = DataOraRicezione ?? DateTime.Now;
                        DataOraRicezione = d.ToLocalTime();
                    }
                }
                
                // Text before the first "_SCARTATO_" becomes the invoice name:
                // "ABC_SCARTATO_9.xml" gives "ABC"; without the marker the name stays empty.
                if (MessageType == QMessageType.MessaggioScartoIntermed)
                {
                    int pos = FileName.IndexOf("_SCARTATO_");
                    if (pos >= 0)
                    {
                        NomeFileFattura = FileName.Substring(0, pos);
                    }
                }

                // Same cut at "_FIRMATO_", plus the intermediary name from nomeFileSdi when that
                // element exists.
                if (MessageType == QMessageType.MessaggioFirmaIntermed)
                {
                    int pos = FileName.IndexOf("_FIRMATO_");
                    if (pos >= 0)
                    {
                        NomeFileFattura = FileName.Substring(0, pos);
                    }

                    //Per avere il nome del file SdI della fattura utilizziamo il campo nomeFileSdi
                    xElement = xRootElement.Element("nomeFileSdi");
                    if (xElement != null)
                    {
                        NomeFileFatturaIntermed = xElement.Value;
                    }
                }

                // Same cut at "_INVIATO_"; NomeFileFatturaIntermed stays empty for this type.
                if (MessageType == QMessageType.MessaggioInviatoIntermed)
                {
                    int pos = FileName.IndexOf("_INVIATO_");
                    if(pos>=0)
                    {
                        NomeFileFattura = FileName.Substring(0, pos);
                    }

                }


                // Always true at this point, because Versione was set to "0" above.
                b = !String.IsNullOrWhiteSpace(Versione);
            }
            catch
            {
                Versione = "";

                b = false;
            }

            return b;
        }

        /// <summary>
        /// Reads a QFEM-owned message: version from the Version attribute, creator flag, invoice
        /// name, time and note. Success needs a non-blank version; a missing Version attribute
        /// throws and gives false.
        /// </summary>
        bool LoadXml_NotificaQFEM(XElement xRootElement, XNamespace xRootNamespace)
        {
            bool b = false;

            //fai il parse dell'xml che è stato caricato
            try
            {
                Versione = xRootElement.Attribute("Version").Value;

                XAttribute xAttribute = null;

                xAttribute = xRootElement.Attribute("CreatedByUser");
                if (xAttribute != null)
                {
                    // Only the exact text "1" means true; "true" or "yes" give false, and an
                    // absent attribute explicitly resets to false.
                    IsCreatedByUser = (xAttribute.Value == "1");
                }
                else IsCreatedByUser = false;

                XElement xElement = null;

                xElement = xRootElement.Element("NomeFile");
                if (xElement != null)
                {
                    NomeFileFattura = xElement.Value;
                }

                xElement = xRootElement.Element("DataOra");
                if (xElement != null)
                {
                    string s = xElement.Value;
                    if (!String.IsNullOrWhiteSpace(s))
                    {
                        // Current-culture parse, kept with its time part.
                        DataOraRicezione = DateTime.Parse(s);
                    }
                }

                xElement = xRootElement.Element("Note");
                if (xElement != null)
                {
                    Note = xElement.Value;
                }

                // The elements read above do not affect the result; only the version decides it.
                b = !String.IsNullOrWhiteSpace(Versione);
            }
            catch
            {
                Versione = "";

                b = false;
            }

            return b;
        }

        /// <summary>
        /// Collects CUP and CIG codes from every child of the given tag, in document order, one
        /// space apart. Two DatiContratto elements, one with CodiceCUP "A1" and one with CodiceCIG
        /// "B2", give "CUP: A1 CIG: B2"; no matching element gives "".
        /// </summary>
        string GetCodiceCUPCodiceCIGElencoPerTipoDocumento(XElement xFatturaElettronicaDatiGeneraliElement, string sDocumentTag)
        {
            string s="";

            XElement xElement = null;

            foreach (XElement xItem in xFatturaElettronicaDatiGeneraliElement.Elements(sDocumentTag))
            {
                xElement = xItem.Element("CodiceCUP");
                if (xElement != null)
                {
                    // The separator is added only after existing text, so the result never starts
                    // with a space.
                    if (!String.IsNullOrWhiteSpace(s)) s = s + " ";
                    s = s + "CUP: " + xElement.Value;
                }

                xElement = xItem.Element("CodiceCIG");
                if (xElement != null)
                {
                    if (!String.IsNullOrWhiteSpace(s)) s = s + " ";
                    s = s + "CIG: " + xElement.Value;
                }
            }

            return s;
        }

        /// <summary>
        /// Walks Notifiche in list order and keeps the status of the most relevant message. A
        /// message whose mapped status is Ininfluente is skipped; the first counted one sets the
        /// status; a later one overrides only with a strictly later DataOraRicezione. A message
        /// flagged always-set overrides and stops the walk.
        /// </summary>
        QFatturaStatus GetStatus()
        {
            // Non-invoice objects, and any exception during the walk, end as Indefinito.
            QFatturaStatus st = QFatturaStatus.Indefinito;

            try
            {
                if (IsFattura)
                {
                    // An invoice with no notifications yet is waiting: Attesa.
                    if (Notifiche.Count == 0)
                    {
                       st = QFatturaStatus.Attesa;
                    }
                    else
                    {
                        bool bStatusSet = false;
                        // Floor for date comparison; a notification without a date uses the same
                        // floor, so it is never later than anything.
                        DateTime dtStatusSet = new DateTime(1900, 1, 1);

                        //controllo tutti i messaggi ad esclusione delle notifiche di tipo Altro
                        foreach (QFatturaElettronica n in Notifiche)
                        {
                            QMessageTypeInfo messageInfo = QFatturaElettronicaHelper.GetMessageTypeInfo(n.MessageType);

                            if (messageInfo != null)
                            {
                                // Each message type maps to a B2B and a PA status; IsFatturaPA,
                                // that is a six-character recipient code, picks the PA pair.
                                QFatturaStatus messageFatturaStatus = messageInfo.FatturaStatusB2B;
                                bool           bAlwaysSetStatus = messageInfo.AlwaysSetStatusB2B;

                                if (IsFatturaPA)
                                {
                                    messageFatturaStatus = messageInfo.FatturaStatusPA;
                                    bAlwaysSetStatus = messageInfo.AlwaysSetStatusPA;
                                }
                                
                                // Ininfluente messages are skipped entirely, so an invoice with
                                // only such notifications stays Indefinito, not Attesa.
                                if (messageFatturaStatus != QFatturaStatus.Ininfluente)   //se non è Ininfluente
                                {
                                    // Strictly greater: two messages with the same time keep the
                                    // first one's status.
                                    bool bFirstSetStatusOrGreaterDate =
                                        (DateTime.Compare((n.DataOraRicezione ?? new DateTime(1900, 1, 1)), dtStatusSet) > 0);

                                    // Trace: A (status X, 10:00), then B (status Y, 09:00), then C
                                    // (status Z, no date). A sets X and the mark 10:00; B is
                                    // earlier, so it is ignored; C's missing date maps to the
                                    // floor, so X stays. If B were always-set, it would give Y and
                                    // stop the loop.
                                    if ((!bStatusSet) || (bFirstSetStatusOrGreaterDate) || (bAlwaysSetStatus))
                                        //assegno lo stato corrente
                                    {
                                        st = messageFatturaStatus;
                                        bStatusSet = true;

                                        // Stops at the first always-set message in list order, so
                                        // later messages, even later-dated ones, are never
                                        // examined.
                                        if (bAlwaysSetStatus) break;

                                        // The mark moves only on a strictly later date, so a first
                                        // message without a date sets the status but leaves the
                                        // mark at the floor, and any dated message then overrides
                                        // it.
                                        if (bFirstSetStatusOrGreaterDate)
                                            dtStatusSet = (n.DataOraRicezione ?? new DateTime(1900, 1, 1));
                                    }
                                }
                            }

                        }

                    }
                }
            }
            catch
            {
                // Any exception, for example an unmapped message type throwing in the helper,
                // leaves the status Indefinito instead of propagating.
                st = QFatturaStatus.Indefinito;
            }

            return st;
        }

        /// <summary>
        /// Defaults: first body, full parse, no CUP/CIG list, no payment rows.
        /// </summary>
        public bool LoadXml(string filePath)
        {
            return LoadXml(filePath, 0, false, false, false);
        }
        /// <summary>
        /// With bFileNameOnly true, only FileName and FileFullPath are set and the call returns
        /// false.
        /// </summary>
        public bool LoadXml(string filePath, bool bFileNameOnly)
        {
            return LoadXml(filePath, 0, bFileNameOnly, false, false);
        }
        /// <summary>
        /// Loads the given zero-based body with default options.
        /// </summary>
        public bool LoadXml(string filePath, int nFatturaElettronicaBodyIndex)
        {
            return LoadXml(filePath, nFatturaElettronicaBodyIndex, false, false, false);
        }
        /// <summary>
        /// Returns true only when the file content parsed and the chosen loader succeeded. A blank
        /// path changes nothing; otherwise the file name and path are set first, even if everything
        /// after fails.
        /// </summary>
        public bool LoadXml(string filePath, int nFatturaElettronicaBodyIndex, 
            bool bFileNameOnly,
            bool bLoadCodiceCUPCodiceCIGElenco, bool bLoadDatiPagamento)
        {
            bool b = false;

            if (!String.IsNullOrWhiteSpace(filePath))
            {
                // Set before parsing because the intermediary loader reads FileName to derive the
                // invoice name.
                FileName = Path.GetFileName(filePath);
                FileFullPath = filePath;

                // With bFileNameOnly the file is never opened, which is enough for listing files
                // cheaply.
                if (!bFileNameOnly)
                {
                    //carica il contenuto del file
                    string sXmlString = QFatturaElettronicaHelper.GetXmlStringFromFile(filePath);


                    // Empty or whitespace file text returns false without touching MessageType.
                    if(!String.IsNullOrWhiteSpace(sXmlString))
                    {
                        XNamespace xRootNamespace = "";
                        XElement xRootElement = null;

                        try
                        {
                            XDocument xFileDoc = XDocument.Parse(sXmlString);

                            // The helper also returns the root element and namespace; MessageType
                            // is set before dispatch because the intermediary loader branches on
                            // it.
                            MessageType = QFatturaElettronicaHelper.GetMessageType(xFileDoc, out xRootNamespace, out xRootElement);

                            // Invoice types use their own loaders; every other type is routed by
                            // the schema owner from its type info.
                            switch (MessageType)
                            {
                                case QMessageType.Fattura:
                                    //carica la fattura
                                    b = LoadXml_Fattura(xRootElement, nFatturaElettronicaBodyIndex, bLoadCodiceCUPCodiceCIGElenco, bLoadDatiPagamento);
                                    break;
                                case QMessageType.FatturaSemplificata:
                                    b = LoadXml_FatturaSemplificata(xRootElement, nFatturaElettronicaBodyIndex);
                                    break;
                                default:
                                    // A type without info, or with an owner outside the three
                                    // handled cases, ends in false.
                                    QMessageTypeInfo messageInfo = QFatturaElettronicaHelper.GetMessageTypeInfo(MessageType);
                                    if (messageInfo != null)
                                    {
                                        switch(messageInfo.Owner)
                                        {
                                            case QMessageSchemaOwner.SdI:
                                                b = LoadXml_Notifica(xRootElement, xRootNamespace);
                                                break;
                                            case QMessageSchemaOwner.Digithera:
                                                b = LoadXml_NotificaIntermed(xRootElement, xRootNamespace);
                                                break;
                                            case QMessageSchemaOwner.QFEM:
                                                b = LoadXml_NotificaQFEM(xRootElement, xRootNamespace);
                                                break;
                                            default:
                                                //Schema XML non riconosciuto
                                                b = false;
                                                break;
                                        }

                                    }
                                    else
                                    {
                                        //Messaggio non riconosciuto
                                        b = false;
                                    }
                                    break;
                            }
                        }
                        catch
                        {
                            // XML parse errors, helper exceptions and anything thrown by a loader
                            // all give false; loader exceptions are mostly caught inside the
                            // loaders.
                            b = false;
                        }
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Re-reads the file and returns the Attachment text of the entry in body
        /// PosizioneFatturaInFile whose NomeAttachment matches exactly; if several match, the last
        /// one wins. It returns "" on blank arguments, on a non-invoice root or on any failure.
        /// </summary>
        public string GetAttachment(string sNomeAttachment, string filePath)
        {
            string s = "";

            if (!String.IsNullOrWhiteSpace(sNomeAttachment) && !String.IsNullOrWhiteSpace(filePath))
            {
                // NumeroFattureInFile is set only by an invoice load, so an object never loaded as
                // an invoice returns "" here.
                if (NumeroFattureInFile > 0)
                {
                    try
                    {
                        XDocument xFileDoc = XDocument.Parse(QFatturaElettronicaHelper.GetXmlStringFromFile(filePath));

                        XNamespace xRootNamespace = QFatturaElettronicaHelper.GetRootNamespaceFromXML(xFileDoc);
                        // The root is matched with its namespace, while the children below are
                        // looked up by unqualified name, the same way the loaders look them up.
                        XElement xRootElement = xFileDoc.Element(xRootNamespace + "FatturaElettronica");

                        if (xRootElement != null)
                        {
                            // Side effect: re-reads Versione, which raises its notification if the
                            // file changed.
                            Versione = xRootElement.Attribute("versione").Value;
                            
                            List<XElement> xFatturaElettronicaBodyCollection = new List<XElement>(xRootElement.Elements("FatturaElettronicaBody"));

                            // The body is chosen by the position stored at load time, so the file
                            // must still have that body; a shorter file throws and the result is
                            // "".
                            List<XElement> xAllegatiCollection = new List<XElement>(xFatturaElettronicaBodyCollection[PosizioneFatturaInFile].Elements("Allegati"));
                            foreach (XElement xAllegati in xAllegatiCollection)
                            {
                                // An Allegati element without NomeAttachment throws here and makes
                                // the whole lookup return "".
                                if (xAllegati.Element("NomeAttachment").Value == sNomeAttachment)
                                {
                                    s = xAllegati.Element("Attachment").Value;
                                }
                            }

                        }
                    }
                    catch
                    {
                        // Any failure returns "", indistinguishable from an attachment not found.
                        s = "";
                    }
                }
            }

            return s;
        }

        /// <summary>
        /// HasAllegati is computed, so it is re-raised when a change alters the item count. An Add,
        /// a Remove or a Reset (Clear, which lists no items) does; replacing one item with one
        /// other does not.
        /// </summary>
        void Attachments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // OldItems and NewItems are null for a Reset, so their counts default to 0 and the
            // Reset test below is needed.
            int nOld = 0;
            if (e.OldItems != null) nOld = e.OldItems.Count;
            int nNew = 0;
            if (e.NewItems != null) nNew = e.NewItems.Count;
            if (nNew != nOld || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // Any value works: the private setter only raises HasAllegati, which recomputes
                // from the collection.
                HasAllegati = false;    //makes the binding re-evaluated
            }
        }

        /// <summary>
        /// Re-raises computed properties when a property they depend on changes. Since the
        /// re-raised names go through the same event, the handler runs again for them: one
        /// MessageType change raises IsNotifica three times, once for each of the
        /// notification-group flags.
        /// </summary>
        void QFatturaElettronica_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MessageType")
            {
                // The order matters only for listeners; each write raises exactly one notification
                // and stores nothing.
                IsIntermedMessage = false;
                IsSdIMessage = false;
                IsQFEMMessage = false;
                IsFattura = false;
                IsFatturaOrdinaria = false;
            }
            if (e.PropertyName == "CodiceDestinatario")
            {
                // Also changes which status columns GetStatus uses, but Status is not re-raised
                // here, only on Notifiche changes.
                IsFatturaPA = false;
            }
            // Triggered by the three writes above, so a MessageType change reaches IsNotifica
            // through this branch.
            if ((e.PropertyName == "IsIntermedMessage")
                || (e.PropertyName == "IsSdIMessage")
                || (e.PropertyName == "IsQFEMMessage"))
            {
                IsNotifica = false;
            }

            if (e.PropertyName == "DatiGeneraliDocumentoTipoDocumento")
            {
                // Keeps bindings on the credit-note flag in step with the raw TipoDocumento code.
                IsTipoDocumentoNotaCredito = false;
            }
        }

        /// <summary>
        /// Any Add, Remove, Replace, Move or Reset on Notifiche re-raises Status; changes inside
        /// the notification objects themselves do not.
        /// </summary>
        void Notifiche_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The value is ignored by the private setter; readers get the fresh GetStatus result.
            Status = QFatturaStatus.Indefinito;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises with the given name string; callers pass names that match a property exactly, and
        /// the internal handler compares those strings.
        /// </summary>
        protected void RaisePropertyChanged(string name)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

    }
}

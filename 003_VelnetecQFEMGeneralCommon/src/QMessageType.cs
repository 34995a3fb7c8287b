/*
 * Lists the message kinds as fixed integers 0 to 22 with Description texts, under
 * EnumDescriptionTypeConverter; some texts repeat, so a text alone does not identify a single
 * member.
 */
using System.ComponentModel;

namespace Velnetec.QFEM.General.Common
{
	/// <summary>
	/// Tipi di messaggi
	/// </summary>
	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum QMessageType
	{
		/// <summary>
		/// This is the only member here with an empty Description text.
		/// </summary>
		[Description("")]
		Altro = 0,
		[Description("Fattura")]
		Fattura = 1,
		/// <summary>
		/// Its Description text is the same as that of MessaggioScartoPA, value 16.
		/// </summary>
		[Description("Scarto")]
		MessaggioScarto = 2,
		[Description("Consegna")]
		MessaggioConsegna = 3,
		/// <summary>
		/// Its Description text is the same as that of MessaggioMancataConsegnaPA, value 15.
		/// </summary>
		[Description("Mancata Consegna")]
		MessaggioMancataConsegna = 4,
		[Description("Metadati")]
		MessaggioMetadati = 5,
		[Description("Scarto da Digithera")]
		MessaggioScartoIntermed = 6,
		[Description("Firmato da Digithera")]
		MessaggioFirmaIntermed = 7,
		[Description("Fattura Semplificata")]
		FatturaSemplificata = 8,
		[Description("Attestazione Avvenuta Trasmissione")]
		MessaggioAttestazioneTrasmissione = 9,
		[Description("Decorrenza Termini")]
		MessaggioDecorrenzaTermini = 10,
		[Description("Esito Committente")]
		MessaggioEsitoCommittente = 11,
		[Description("Esito Cedente")]
		MessaggioEsitoCedente = 12,
		[Description("Scarto Committente")]
		MessaggioScartoCommittente = 13,
		[Description("Esito FTP")]
		MessaggioEsitoFtp = 14,
		/// <summary>
		/// It shares the text "Mancata Consegna" with value 4.
		/// </summary>
		[Description("Mancata Consegna")]
		MessaggioMancataConsegnaPA = 15,
		/// <summary>
		/// It shares the text "Scarto" with value 2.
		/// </summary>
		[Description("Scarto")]
		MessaggioScartoPA = 16,
		[Description("Ricevuto da Digithera")]
		MessaggioInviatoIntermed = 17,
		[Description("Inviato")]
		MessaggioInviatoQFEM = 18,
		[Description("Note")]
		MessaggioNoteQFEM = 19,
		[Description("Chiuso da QFEM")]
		MessaggioChiusoQFEM = 20,
		[Description("Scarto da QFEM")]
		MessaggioScartoQFEM = 21,
		/// <summary>
		/// This member has the highest value, 22.
		/// </summary>
		[Description("Altro da Digithera")]
		MessaggioAltroIntermed = 22
	}
}

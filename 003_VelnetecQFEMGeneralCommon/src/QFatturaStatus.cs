/*
 * Declares the invoice states as fixed integers 0 to 6, each with a Description text, and attaches
 * EnumDescriptionTypeConverter as the type's converter.
 */
using System.ComponentModel;

namespace Velnetec.QFEM.General.Common
{
	/// <summary>
	/// Stati della fattura
	/// </summary>
	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum QFatturaStatus
	{		
		[Description("Non definito")]
		Indefinito = 0,
		[Description("Concluso")]
		Concluso = 1,
		[Description("Da controllare")]
		Controllare = 2,
		[Description("Mancata consegna")]
		MancataConsegna = 3,
		[Description("Scarto")]
		Scarto = 4,
		/// <summary>
		/// The Description text differs from the member name.
		/// </summary>
		[Description("In elaborazione")]
		Attesa = 5,
		[Description("")]
		Ininfluente = 6
	}
}

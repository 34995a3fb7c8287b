/*
 * Lists the message schema owners as fixed integers 0 to 3, each with a Description text, under
 * EnumDescriptionTypeConverter.
 */
using System.ComponentModel;

namespace Velnetec.QFEM.General.Common
{
	/// <summary>
	/// Tipi di schema messaggi
	/// </summary>
	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum QMessageSchemaOwner
	{
		[Description("Non definito")]
		Undefined = 0,
		[Description("Digithera")]
		Digithera = 1,
		[Description("SdI")]
		SdI = 2,
		[Description("QFEM")]
		QFEM = 3
	}
}

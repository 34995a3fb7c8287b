using System.ComponentModel;

namespace Velnetec.QFEM.General.Common
{
	/// <summary>
	/// Tipi di trasferimento file
	/// </summary>
	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum QFTPType
	{
		/// <summary>
		/// Generico
		/// </summary>
		[Description("FTP Generico")]
		Generic = 0,
		/// <summary>
		/// Digithera
		/// </summary>
		[Description("Digithera")]
		Digithera = 1,
		/// <summary>
		/// SdI
		/// </summary>
		[Description("SdI")]
		SdI = 2
	}
}

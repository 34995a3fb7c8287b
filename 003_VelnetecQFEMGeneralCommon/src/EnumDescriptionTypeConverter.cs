/*
 * Converts enum values to display text, using the Description attribute of the matching enum
 * member and falling back to the member name; conversions to other target types are passed to the
 * base EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Velnetec.QFEM.General.Common
{
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type)
        {
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value != null)
            {
                if (destinationType == typeof(string))
                {
                    // GetField looks up the member by the text of the value; an undefined number
                    // such as 5 prints as "5" and a combined flags value prints as "A, B", so
                    // neither finds a field and the result is an empty string.
                    FieldInfo fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
                        var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        // An attribute whose Description is null or empty is treated as missing,
                        // so the member name is returned instead.
                        return ((attributes.Length > 0) && (!string.IsNullOrEmpty(attributes[0].Description))) ? attributes[0].Description : value.ToString();
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
            // A null value is returned unchanged whatever the destination type.
            return value;
        }
    }
}

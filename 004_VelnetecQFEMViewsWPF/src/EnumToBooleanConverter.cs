using System;
using System.Globalization;
using System.Windows.Data;

namespace Velnetec.QFEM.Views.WPF
{
    /// <summary>
    /// Lega un valore enum a un RadioButton: vero quando il valore è il membro nominato nel ConverterParameter
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}

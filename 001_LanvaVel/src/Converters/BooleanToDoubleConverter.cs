using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace LanvaVel.Converters
{
    /// <summary>
    /// Converter that maps a bool to the number OnTrue or OnFalse (a border width, an opacity).
    /// </summary>
    class BooleanToDoubleConverter : IValueConverter
    {
        public double OnTrue { get; set; }
        public double OnFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? OnTrue : OnFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double number && number == OnTrue;
        }
    }
}

using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace LanvaVel.Converters
{
    /// <summary>
    /// Converter that maps a bool to the row or column size OnTrue or OnFalse.
    /// </summary>
    class BooleanToGridLengthConverter : IValueConverter
    {
        public GridLength OnTrue { get; set; }
        public GridLength OnFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? OnTrue : OnFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is GridLength length && length.Equals(OnTrue);
        }
    }
}

using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace LanvaVel.Converters
{
    /// <summary>
    /// Converter that turns true into false and false into true, both ways.
    /// </summary>
    class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}

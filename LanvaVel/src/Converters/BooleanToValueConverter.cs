using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace LanvaVel.Converters
{
    /// <summary>
    /// Converter that maps true to OnTrue and anything else to OnFalse; the converters the XAML names
    /// fix the values' type, so XAML reads OnTrue and OnFalse as that type.
    /// </summary>
    class BooleanToValueConverter<T> : IValueConverter
    {
        public T OnTrue { get; set; }
        public T OnFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? OnTrue : OnFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T given && EqualityComparer<T>.Default.Equals(given, OnTrue);
        }
    }

    /// <summary>A bool as the number OnTrue or OnFalse (a border width, an opacity).</summary>
    class BooleanToDoubleConverter : BooleanToValueConverter<double> { }

    /// <summary>A bool as the row or column size OnTrue or OnFalse.</summary>
    class BooleanToGridLengthConverter : BooleanToValueConverter<GridLength> { }
}

using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace LanvaVel.Pages
{
    /// <summary>
    /// Converter that gives OnTrue for true and OnFalse for anything else; TableItemsPage's
    /// AreAllSelectedCheckBox (glyph), exoflimenoConverter (text) and IsPortrait2Orientation
    /// (StackOrientation) resources are instances of it.
    /// </summary>
    class BooleanToObjectConverter : IValueConverter
    {
        public object OnTrue { get; set; }

        public object OnFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? OnTrue : OnFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

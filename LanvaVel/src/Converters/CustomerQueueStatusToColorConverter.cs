using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LanvaVel.Converters
{
    /// <summary>
    /// Converter that colours a queued order's status: green once it reads ready, orange while it is
    /// being prepared, black with no status.
    /// </summary>
    class CustomerQueueStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var status = value as string;
            if (string.IsNullOrWhiteSpace(status))
                return Colors.Black;
            return status.Contains("ready", StringComparison.OrdinalIgnoreCase) || status.Contains("έτοιμ", StringComparison.OrdinalIgnoreCase)
                ? Colors.Green
                : Colors.DarkOrange;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

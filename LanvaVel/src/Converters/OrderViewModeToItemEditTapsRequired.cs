using System;
using System.Globalization;
using LanvaVel.PageModels;
using Microsoft.Maui.Controls;

namespace LanvaVel.Converters
{
    /// <summary>
    /// Converter that gives the taps that open a reviewed line's extras: two in the one-window and
    /// split views, where opening them changes the screen (one tap there only selects the line), one
    /// in the views that show the extras beside the review.
    /// </summary>
    class OrderViewModeToItemEditTapsRequired : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is OrderPageModel.OrderViewModes.OneView or OrderPageModel.OrderViewModes.SplitView ? 2 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

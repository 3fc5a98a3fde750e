/*
 * Maps a boolean binding value to one of two colors, returning TrueColor for true and FalseColor
 * for false. Both colors are bindable properties on the converter itself, so they can be bound,
 * and each defaults to transparent. Each change callback writes the new value back through the CLR
 * setter, whose equality check returns at once because the value is already stored, so there is no
 * recursion. Conversion runs one way only.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LanvaVel.Converters
{
    class Bool2ColorConverter : BindableObject, IValueConverter
    {
        #region TrueColorProperty

        /// <summary>
        /// With the Colors.Transparent default, a true value renders as transparent until TrueColor
        /// is set; FalseColor works the same way.
        /// </summary>
        public static BindableProperty TrueColorProperty =
            BindableProperty.Create(nameof(TrueColor), typeof(Color), typeof(Button),
                 Colors.Transparent, BindingMode.OneWay, null, TrueColorChanged);

        public Color TrueColor
        {
            get => (Color)GetValue(TrueColorProperty);
            set
            {
                if (Color.Equals(TrueColor, value))
                    return;

                SetValue(TrueColorProperty, value);
                OnPropertyChanged();
            }
        }

        private static void TrueColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as Bool2ColorConverter).TrueColor = (Color)newValue;
        }

        #endregion TrueColorProperty

        #region FalseColorProperty

        public static BindableProperty FalseColorProperty =
            BindableProperty.Create(nameof(FalseColor), typeof(Color), typeof(Button),
                 Colors.Transparent, BindingMode.OneWay, null, FalseColorChanged);

        public Color FalseColor
        {
            get => (Color)GetValue(FalseColorProperty);
            set
            {
                if (Color.Equals(FalseColor, value))
                    return;

                SetValue(FalseColorProperty, value);
                OnPropertyChanged();
            }
        }

        private static void FalseColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as Bool2ColorConverter).FalseColor = (Color)newValue;
        }

        #endregion FalseColorProperty


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws when value is null or not a bool, so a bound string such as
            // "true" is not accepted.
            return ((bool)value) ? TrueColor : FalseColor;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A color is never mapped back to a bool, so a TwoWay binding using this converter
            // throws when it writes back.
            throw new NotSupportedException();
        }
    }
}

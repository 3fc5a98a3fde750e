/*
 * Builds a two-line caption control: a small title label stacked above a bold text label in a
 * vertical StackLayout with no spacing and a 33-unit height request. The bindable properties
 * Title, Text, TextFontSize and TextColor pass their values to the inner labels through change
 * callbacks. XAML bindings reach the labels this way, because bindings call SetValue without going
 * through the CLR setters. The CLR setters skip equal values, store the value through SetValue and
 * raise PropertyChanged.
 */
using System;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;

namespace LanvaVel.CustomControls
{
    class TitleLabel : StackLayout
    {
        #region attributes

        #region TitleProperty

        public static BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(TitleLabel),
                string.Empty, BindingMode.OneWay, null, TitleChanged);

        private static void TitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            TitleLabel tl = bindable as TitleLabel;
            // A null new value gives null text through the null-conditional, which clears the
            // title label.
            tl.titleLabel.Text =  newValue?.ToString();
        }

        #endregion TitleProperty

        #region TextProperty

        public static BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TitleLabel),
                string.Empty, BindingMode.OneWay, null, TextChanged);

        private static void TextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            TitleLabel tl = bindable as TitleLabel;
            // Any exception from the assignment is caught and ignored, so the previous text stays
            // shown.
            try
            {
                tl.textLabel.Text = newValue != null ? newValue.ToString() : null;
            }
            catch { }
        }

        #endregion TextProperty

        #region TextFontSizeProperty

        /// <summary>
        /// Change callbacks run only when the stored value changes, so textLabel keeps its own font
        /// size until a value other than the default 10 is set. TextColor works the same way with
        /// its Black default.
        /// </summary>
        public static BindableProperty TextFontSizeProperty =
            BindableProperty.Create(nameof(TextFontSize), typeof(double), typeof(TitleLabel),
                10D, BindingMode.OneWay, null, TextFontSizeChanged);

        private static void TextFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as TitleLabel).textLabel.FontSize = (double)newValue;
        }

        #endregion TextFontSizeProperty

        #region TextColorProperty

        public static BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TitleLabel),
                Colors.Black, BindingMode.OneWay, null, TextColorChanged);

        private static void TextColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as TitleLabel).textLabel.TextColor = (Color)newValue;
        }

        #endregion TextColorProperty

        /// <summary>
        /// Both inner labels are assigned in the constructor, before any property value can be set
        /// on the instance, so the callbacks that dereference them find them in place.
        /// </summary>
        private Label titleLabel;
        private Label textLabel;

        FontAttributes fzm;

        #endregion attributes

        #region constructors

        public TitleLabel()
        {
            // The title font size is fixed at 12 and centred; textLabel gets no font size here and
            // is bold with a 2-unit left margin.
            titleLabel = new Label
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 0)
            };
            textLabel = new Label
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(2, 0, 0, 0),
                FontAttributes = FontAttributes.Bold
            };

            Spacing = 0;
            Orientation = StackOrientation.Vertical;
            HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
            VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
            HeightRequest = 33;
            Margin = new Thickness(0, 0, 0, 0);
            // The order of Add sets the stacking: the title is added first, so it appears above
            // the text.
            Children.Add(titleLabel);
            Children.Add(textLabel);
        }

        #endregion constructors

        #region properties

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                // The comparison is ordinal, so strings that differ only in case still count as a
                // change.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                    return;

                SetValue(TitleProperty, value);
                titleLabel.Text = value;
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;
                SetValue(TextProperty, value);
                textLabel.Text = value;
                OnPropertyChanged();
            }
        }

        public double TextFontSize
        {
            get => (double)GetValue(TextFontSizeProperty);
            set
            {
                // This is exact double equality: assigning 10.0 over the default 10 returns early
                // with no notification.
                if (TextFontSize == value)
                    return;
                SetValue(TextFontSizeProperty, value);
                textLabel.FontSize = value;
                OnPropertyChanged();
            }
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set
            {
                // Nothing is written to textLabel here; the TextColorChanged callback that
                // SetValue triggers applies the color.
                if (Color.Equals(TextColor, value))
                    return;

                SetValue(TextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public FontAttributes TextFontAttributes
        {
            get => fzm;
            set
            {
                if(fzm == value)
                    return;

                fzm = value;
                OnPropertyChanged();
            }
        }

        #endregion properties
    }
}

/*
 * Numeric keypad control: buttons wired to Number_Clicked append their text to Value, and
 * Backspace_Clicked trims its last character. Bindable properties set the key colour, show or hide
 * the decimal-separator key, and supply two optional views that the change callbacks place into
 * rootGrid. The footer goes in row 4 across all columns, and the extra view goes in the last
 * column across all rows. The decimal key's label comes from the current UI culture when the
 * control is constructed.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace LanvaVel.CustomControls;

public partial class NumKeyboardView : ContentView
{
    private const string FooterViewName      = "footerView";

    public static BindableProperty KeyColorProperty
        = BindableProperty.Create(nameof(KeyColor), typeof(Color), typeof(NumKeyboardView), Colors.LightGray,
            BindingMode.TwoWay);

    public static BindableProperty AllowDecimalPointProperty
        = BindableProperty.Create(nameof(AllowDecimalPoint), typeof(bool), typeof(NumKeyboardView), true,
            BindingMode.TwoWay, propertyChanged: allowDecimalPointChanged);

    public static BindableProperty ValueProperty
        = BindableProperty.Create(nameof(Value), typeof(string), typeof(NumKeyboardView), string.Empty,
            BindingMode.OneWayToSource, propertyChanged: valueChanged);

    public static BindableProperty FooterProperty
        = BindableProperty.Create(nameof(Footer), typeof(View), typeof(NumKeyboardView), default(View?),
            BindingMode.TwoWay, propertyChanged: footerChanged);

    public static BindableProperty ExtraColumnProperty
        = BindableProperty.Create(nameof(ExtraColumn), typeof(View), typeof(NumKeyboardView), default(View?),
            BindingMode.TwoWay, propertyChanged: extracolumnChanged);

    public Color KeyColor
    {
        get => (Color)GetValue(KeyColorProperty);
        set
        {
            // Returns early when the value is unchanged, so OnPropertyChanged is raised only on a
            // real change; the other setters use the same guard.
            if (Equals(KeyColor, value)) return;
            SetValue(KeyColorProperty, value);
            OnPropertyChanged();
        }
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set
        {
            // Ordinal comparison, so strings that differ only by culture rules still count as
            // different values.
            if (string.Equals(Value, value, StringComparison.Ordinal)) return;
            SetValue(ValueProperty, value);
            OnPropertyChanged();
        }
    }

    public bool AllowDecimalPoint
    {
        get => (bool)GetValue(AllowDecimalPointProperty);
        set
        {
            if (AllowDecimalPoint == value) return;
            SetValue(AllowDecimalPointProperty, value);
            OnPropertyChanged();
        }
    }

    public View? Footer
    {
        get => (View)GetValue(FooterProperty);
        set
        {
            if (Equals(Footer, value)) return;
            SetValue(FooterProperty, value);
            OnPropertyChanged();
        }
    }

    public View? ExtraColumn
    {
        get => (View)GetValue(ExtraColumnProperty);
        set
        {
            if (Equals(ExtraColumn, value)) return;
            SetValue(ExtraColumnProperty, value);
            OnPropertyChanged();
        }
    }

    public NumKeyboardView()
    {
        InitializeComponent();

        // Uses the UI culture's currency separator, so the key appends "," in cultures that write
        // decimals with a comma.
        decimalSep.Text = CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator;
        // The command parameter mirrors the label, so a command bound to the key receives the same
        // separator that Number_Clicked appends.
        decimalSep.CommandParameter = decimalSep.Text;
    }

    private static void allowDecimalPointChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var thisKeyboard = bindable as NumKeyboardView;
        if ((bool)newValue)
        {
            // Decimal separator belongs to the bottom row.
            thisKeyboard.decimalSep.IsVisible = true;
            // With the separator visible, zero takes one column beside it. When the separator is
            // hidden, zero spans two columns to fill the gap it leaves.
            Grid.SetColumnSpan(thisKeyboard.ZeroButton, 1);
        }
        else
        {
            thisKeyboard.decimalSep.IsVisible = false;
            Grid.SetColumnSpan(thisKeyboard.ZeroButton, 2);
        }
    }

    private void Number_Clicked(object sender, EventArgs e)
    {
        // Appends the pressed key's text, for example "12" plus "3" gives "123".
        if (sender is Button button)
            Value += button.Text;
    }

    private void Backspace_Clicked(object sender, EventArgs e)
    {
        // Trims one character, so "123" becomes "12" and "7" becomes empty; an empty Value is left
        // as it is.
        if (Value.Length > 1)
            Value = Value.Remove(Value.Length - 1, 1);
        else if (Value.Length == 1)
            Value = string.Empty;
    }

    private static void extracolumnChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var thisKeyboard = bindable as NumKeyboardView;
        if (oldValue == newValue) return;

        // The previous view is removed first, so replacing the property does not leave the old
        // view in the grid.
        if (oldValue is View oldView)
            thisKeyboard.rootGrid.Remove(oldView);

        if (newValue is View newView)
        {
            thisKeyboard.StyleId = "extraColumnView";
            // The view is placed in whatever column is last and stretched over every row, using
            // the grid's definition counts at the moment of the change.
            thisKeyboard.rootGrid.Add(newView, column: thisKeyboard.rootGrid.ColumnDefinitions.Count - 1, row: 0);
            Grid.SetRowSpan(newView, thisKeyboard.rootGrid.RowDefinitions.Count);
        }
    }

    private static void footerChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var thisKeyboard = bindable as NumKeyboardView;
        if (oldValue == newValue) return;

        if (oldValue is View oldView)
            thisKeyboard.rootGrid.Remove(oldView);

        if (newValue is View newView)
        {
            thisKeyboard.StyleId = FooterViewName;
            // The footer sits in row 4 and spans all current columns, including one that holds an
            // extra column view.
            thisKeyboard.rootGrid.Add(newView, column: 0, row: 4);
            Grid.SetColumnSpan(newView, thisKeyboard.rootGrid.ColumnDefinitions.Count);
        }
    }

    private static void valueChanged(BindableObject bindable, object oldValue, object newValue) { }
}

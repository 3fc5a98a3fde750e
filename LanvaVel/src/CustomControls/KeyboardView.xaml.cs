using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace LanvaVel.CustomControls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class KeyboardView : ContentView
{
    /// <summary>
    /// Defaults to light gray and flows one way from the binding source into this view.
    /// </summary>
    public static BindableProperty KeyColorProperty = BindableProperty.Create("KeyColor", typeof(Color), typeof(KeyboardView), Colors.LightGray, BindingMode.OneWay);
    public Color KeyColor
    {
        get => (Color)GetValue(KeyColorProperty);
        set
        {
            // Returns early on an equal colour, so no value is stored and no change notification
            // is raised.
            if (Equals(KeyColor, value))
            {
                return;
            }

            SetValue(KeyColorProperty, value);
            OnPropertyChanged();
        }
    }

    public KeyboardView()
    {
        InitializeComponent();
        // Takes the currency decimal separator of the current UI culture, so the key shows "," or
        // "." to match.
        decimalSep.Text = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator;
        // Passes the same separator text with the key's command.
        decimalSep.CommandParameter = decimalSep.Text;
    }
}

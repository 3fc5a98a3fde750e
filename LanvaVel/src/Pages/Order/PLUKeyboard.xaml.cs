/*
 * A numeric keypad view whose digit and separator keys append to a two-way bound text and whose
 * backspace key trims it, while the host supplies commands for the other keys. Changing Qnt shows
 * or hides a quantity label that slides in from the right. Each layout pass sizes one row from the
 * height of the keyboard element.
 */
using System.Globalization;
using System.Windows.Input;
using Microsoft.Maui.Layouts;

namespace LanvaVel.Pages.Order;

public partial class PLUKeyboard
{
    /// <summary>
    /// Defaults to two-way binding, so text typed on the keypad flows back to the bound source
    /// without extra setup.
    /// </summary>
    public static BindableProperty KeyboardTextProperty =
        BindableProperty.Create(nameof(KeyboardText), typeof(string), typeof(PLUKeyboard), null,
            BindingMode.TwoWay);

    public string KeyboardText
    {
        get => (string)GetValue(KeyboardTextProperty);
        set
        {
            if (string.Equals(KeyboardText, value, StringComparison.Ordinal))
            {
                return;
            }

            SetValue(KeyboardTextProperty, value);
            // NumberCommand and BackspaceCommand build a new Command on each get, so raising their
            // change makes bindings fetch fresh instances. This runs only when code assigns
            // through this setter, as both commands do. A binding that writes through SetValue
            // skips it.
            OnPropertyChanged(nameof(NumberCommand));
            OnPropertyChanged(nameof(BackspaceCommand));
            OnPropertyChanged(nameof(KeyboardText));
        }
    }

    public static BindableProperty PLUCommandProperty =
        BindableProperty.Create(nameof(PLUCommand), typeof(ICommand), typeof(PLUKeyboard), default(ICommand));

    public ICommand PLUCommand
    {
        get => (ICommand)GetValue(PLUCommandProperty);
        set
        {
            if (Equals(PLUCommand, value))
            {
                return;
            }

            SetValue(PLUCommandProperty, value);
            OnPropertyChanged(nameof(PLUCommand));
        }
    }

    public static BindableProperty XCommandProperty =
        BindableProperty.Create(nameof(XCommand), typeof(ICommand), typeof(PLUKeyboard), default(ICommand));

    public ICommand XCommand
    {
        get => (ICommand)GetValue(XCommandProperty);
        set
        {
            if (Equals(XCommand, value))
            {
                return;
            }

            SetValue(XCommandProperty, value);
            OnPropertyChanged(nameof(XCommand));
        }
    }

    public static BindableProperty ExtraButtonTextProperty =
        BindableProperty.Create(nameof(ExtraButtonText), typeof(string), typeof(PLUKeyboard), null);

    public string ExtraButtonText
    {
        get => (string)GetValue(ExtraButtonTextProperty);
        set
        {
            if (string.Equals(ExtraButtonText, value, StringComparison.Ordinal))
            {
                return;
            }

            SetValue(ExtraButtonTextProperty, value);
            OnPropertyChanged(nameof(ExtraButtonText));
        }
    }

    public static BindableProperty ExtraButtonCommandProperty =
        BindableProperty.Create(nameof(ExtraButtonCommand), typeof(ICommand), typeof(PLUKeyboard), default(ICommand));

    public ICommand ExtraButtonCommand
    {
        get => (ICommand)GetValue(ExtraButtonCommandProperty);
        set
        {
            if (Equals(ExtraButtonCommand, value))
            {
                return;
            }

            SetValue(ExtraButtonCommandProperty, value);
            OnPropertyChanged(nameof(ExtraButtonCommand));
        }
    }

    /// <summary>
    /// qntChanged runs whenever the stored value changes, whether a binding or this setter changes
    /// it, so the label animation stays in step with the bound quantity.
    /// </summary>
    public static BindableProperty QntProperty =
        BindableProperty.Create(nameof(Qnt), typeof(decimal), typeof(PLUKeyboard), decimal.Zero,
            BindingMode.OneWay, null, qntChanged);

    public decimal Qnt
    {
        get => (decimal)GetValue(QntProperty);
        set
        {
            if (Equals(Qnt, value))
            {
                return;
            }

            SetValue(QntProperty, value);
            OnPropertyChanged(nameof(Qnt));
        }
    }


    public PLUKeyboard()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The key's parameter is compared as a string with the current UI culture's decimal separator,
    /// and a match always appends ".". In a culture whose separator is ",", pressing "," turns "12"
    /// into "12.". Any other key is appended as is, so "12" plus "3" gives "123". A null text plus
    /// "5" gives "5".
    /// </summary>
    public ICommand NumberCommand =>
        new Command(num =>
        {
            var numStr = num.ToString();
            var separator = CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
            if (numStr == separator)
            {
                KeyboardText += ".";
            }
            else
            {
                KeyboardText += numStr;
            }
        });

    public ICommand BackspaceCommand =>
        new Command(() =>
        {
            // Text longer than one character loses its last one, so "123" becomes "12". A single
            // character or null becomes an empty string, never null.
            if (KeyboardText?.Length > 1)
            {
                KeyboardText = KeyboardText.Remove(KeyboardText.Length - 1);
            }
            else
            {
                KeyboardText = string.Empty;
            }
        });

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Layout passes can report zero or negative sizes before measuring (the keyboard's own is
        // -1 until it is first laid out, after this view); skipping them avoids a zero-height row.
        if (height > 0 && width > 0 && keyboard.Height > 0)
        {
            // Each row height is split evenly from the keyboard's height. A 400-high keyboard over
            // 5 root rows gives an 80-high row.
            pluRow.Height = new GridLength((double)keyboard.Height / root.RowDefinitions.Count);
        }
    }

    static async void qntChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is PLUKeyboard view)
        {
            var qnt = (decimal)newValue;
            // Exactly 1 hides the label and resets its offset.
            if (qnt == 1m)
            {
                view.lblQnt.IsVisible = false;
                view.lblQnt.TranslationX = 0;
            }
            else
            {
                // For any other value, such as 2.5, the label reads "2.5X" in the current
                // culture's format. It starts half the root's width to the right, waits 100 ms,
                // then slides home over 250 ms.
                view.lblQnt.TranslationX = view.root.Width / 2.0;
                view.lblQnt.Text = qnt.ToString() + "X";
                view.lblQnt.IsVisible = true;
                await Task.Delay(100);
                await view.lblQnt.TranslateTo(0, 0, 250);
            }
        }
    }
}

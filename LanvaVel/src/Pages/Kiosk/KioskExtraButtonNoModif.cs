/*
 * Builds a tappable kiosk option row with a FontAwesome check icon, a title filling the middle and
 * a bold subtitle on the right. Title, SubTitle and IsChecked are bindable properties whose change
 * callbacks push values into the three child labels, so the labels follow both bindings and direct
 * assignments. A tap flips IsChecked, which redraws the icon and its color, and then runs
 * IsCheckedChangedCommand with the row's BindingContext as its parameter.
 */
using System.Windows.Input;

namespace LanvaVel.Pages.Kiosk;

class KioskExtraButtonNoModif : Grid
{

    const string UNCHECKED_ICON = "\xf111"; //circle-o
    const string CHECKED_ICON = "\xf058"; //check-circle

    /// <summary>
    /// Bindings write through SetValue without calling the CLR setters below, so the changed
    /// callbacks are what keep the labels in step with bound values.
    /// </summary>
    public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(KioskExtraButtonNoModif), string.Empty, BindingMode.OneWay, null, TitleChanged);
    public static BindableProperty SubTitleProperty = BindableProperty.Create(nameof(SubTitle), typeof(string), typeof(KioskExtraButtonNoModif), string.Empty, BindingMode.OneWay, null, SubTitleChanged);
    /// <summary>
    /// TwoWay so that a toggle made by tapping is written back to the bound source.
    /// </summary>
    public static BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(KioskExtraButtonNoModif), false, BindingMode.TwoWay, null, IsCheckedChanged);
    public static BindableProperty IsCheckedChangedCommandProperty = BindableProperty.Create(nameof(IsCheckedChangedCommand), typeof(Command), typeof(KioskExtraButtonNoModif), null, BindingMode.OneWay);

    Label lblCheck = null;
    Label lblTitle = null;
    Label lblSubTitle = null;

    public KioskExtraButtonNoModif()
    {
        ColumnSpacing = RowSpacing = 0;
        Margin = new Thickness(5);

        lblCheck = new Label()
        {
            FontFamily = "FontAwesome",
            FontSize = 25,
            VerticalTextAlignment = TextAlignment.Center,
            Text = UNCHECKED_ICON,
            Padding = new Thickness(1, 0),
        };

        lblTitle = new Label()
        {
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(5, 0, 0, 0),
            FontSize = 18,
        };
        // The theme is read only once here, and the icon color is set again only when IsChecked
        // changes.
        if (Application.Current.RequestedTheme == AppTheme.Dark)
        {
            lblCheck.TextColor = Color.FromArgb("#272727");
        }
        else
        {
            lblCheck.TextColor = Color.FromArgb(App.Model.KioskSettings.ColorHex);
        }

        lblSubTitle = new Label()
        {
            TextColor = Colors.Black,
            FontAttributes = FontAttributes.Bold,
            VerticalTextAlignment = TextAlignment.Center,
            Padding = new Thickness(1, 0),
        };



        // The icon gets a fixed 30-unit column, the title takes the remaining width, and the
        // subtitle column is sized to its text.
        this.ColumnDefinitions = new ColumnDefinitionCollection() {
            new ColumnDefinition() {Width = new GridLength(30,GridUnitType.Absolute)},
            new ColumnDefinition() {Width = new GridLength(1,GridUnitType.Star)},
            new ColumnDefinition() {Width = new GridLength(1,GridUnitType.Auto)}
        };

        this.Add(lblCheck, 0, 0);
        this.Add(lblTitle, 1, 0);
        this.Add(lblSubTitle, 2, 0);

        // The Command property is read only once here, so the recognizer keeps that single
        // instance for the control's lifetime.
        GestureRecognizers.Add(
            new TapGestureRecognizer()
            {
                Command = Command
            }
        );
    }

    public string Title
    {
        get
        {
            return (string)GetValue(TitleProperty);
        }
        set
        {
            // The ordinal comparison skips SetValue and the label update when the text is
            // unchanged, including when both values are null.
            if (string.Equals(Title, value, StringComparison.Ordinal))
            {
                return;
            }

            SetValue(TitleProperty, value);

            lblTitle.Text = value;

            OnPropertyChanged(nameof(Title));
        }
    }

    public string SubTitle
    {
        get
        {
            return (string)GetValue(SubTitleProperty);
        }
        set
        {
            if (string.Equals(SubTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            SetValue(SubTitleProperty, value);

            lblSubTitle.Text = value;

            OnPropertyChanged(nameof(SubTitle));
        }
    }

    /// <summary>
    ///  Gets or sets a value indicating whether this instance is checked. 
    /// </summary>
    /// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>.</value>
    public bool IsChecked
    {
        get
        {
            return (bool)GetValue(IsCheckedProperty);
        }
        set
        {
            if (IsChecked == value)
                return;

            SetValue(IsCheckedProperty, value);

            OnPropertyChanged(nameof(Command));
            OnPropertyChanged(nameof(IsChecked));
        }
    }

    /// <summary>
    ///  Gets or sets the is checked changed command. 
    /// </summary>
    /// <value>The is checked changed command.</value>
    public Command IsCheckedChangedCommand
    {
        get
        {
            return (Command)this.GetValue(IsCheckedChangedCommandProperty);
        }
        set
        {
            if (object.Equals(IsCheckedChangedCommand, value))
                return;

            SetValue(IsCheckedChangedCommandProperty, value);

            OnPropertyChanged(nameof(Command));
            OnPropertyChanged(nameof(IsCheckedChangedCommand));
        }
    }

    private static void TitleChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // A null title leaves the previous text in place, while SubTitleChanged clears its label
        // on null.
        if (bindable is KioskExtraButtonNoModif kb && newValue != null)
        {
            kb.lblTitle.Text = newValue.ToString();
        }
    }

    private static void SubTitleChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as KioskExtraButtonNoModif).lblSubTitle.Text = newValue?.ToString();
    }

    private static void IsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var b = bindable as KioskExtraButtonNoModif;
        // When this runs, the stored value already equals newValue, so the setter's equality check
        // returns at once.
        b.IsChecked = (bool)newValue;

        if ((bool)newValue == true)
        {
            b.lblCheck.Text = CHECKED_ICON;
            // The checked state uses the kiosk color from settings whatever the current theme is.
            b.lblCheck.TextColor = Color.FromRgba(App.Model.KioskSettings.ColorHex);
        }
        else
        {
            b.lblCheck.Text = UNCHECKED_ICON;
            if (Application.Current.RequestedTheme == AppTheme.Dark)
            {
                b.lblCheck.TextColor = Color.FromArgb("#272727");
            }
            else
            {
                b.lblCheck.TextColor = Color.FromArgb("333333");
            }

        }
    }

    /// <summary>
    /// Each read builds a new Command that wraps the toggle.
    /// </summary>
    ICommand Command => new Command(() =>
    {
        IsChecked = !IsChecked;
        // This runs after the flip, so the handler sees the new IsChecked value, and it receives
        // the row's BindingContext as its parameter.
        IsCheckedChangedCommand?.Execute(BindingContext);
    });
}

/*
 * Builds the landscape payment panel in code as a two-column grid. The top row holds tappable
 * invoice-type and customer frames. The middle row holds the payment-type list and a keypad. The
 * bottom row holds totals and the Cancel/OK buttons, with a busy indicator spanning all cells.
 * Every control binds to model properties and commands by name. Styles and colours are looked up
 * through the page's resources, then the application's. Captions come from the translation
 * extension, so labels and bindings share one context supplied by the page model.
 */
using LanvaVel.CustomControls;
using LanvaVel.PageModels;

namespace LanvaVel.Pages;

public partial class PayAndReceiptPage : ContentPage
{
    public PayAndReceiptPage(PayAndReceiptPageModel pageModel)
    {
        InitializeComponent();
        // Set after InitializeComponent so the bindings created by the markup resolve against the
        // injected page model.
        BindingContext = pageModel;
    }

    /// <summary>
    /// Rows are 55 fixed, star and 50 fixed high, so only the middle row (list and keypad) grows,
    /// up to the 550 by 1000 cap.
    /// </summary>
    private Grid CreatePaymentContent()
    {
        var root = new Grid
        {
            Style = FindResource("selectionBackground") as Style,
            MaximumHeightRequest = 550,
            MaximumWidthRequest = 1000,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(55)),
                new RowDefinition(),
                new RowDefinition(new GridLength(50)),
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(),
                new ColumnDefinition(),
            },
        };
        // A template binding takes BindingContext from the templated parent, so every string path
        // below resolves against that object rather than one set here.
        root.SetBinding(BindingContextProperty, new TemplateBinding("BindingContext"));

        // Computed once and reused for icons, captions and totals so they all share one platform
        // text size.
        double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

        // Invoice type selector
        var invoiceTap = new TapGestureRecognizer();
        // The frame this recognizer is added to makes the whole tile, not just its label, invoke
        // the model's command.
        invoiceTap.SetBinding(TapGestureRecognizer.CommandProperty, "InvoiceSelectCommand");
        var invoiceGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(20)),
                new ColumnDefinition(),
            },
        };
        // The glyph goes in the 20-wide column 0 and relies on the FontAwesome family being
        // registered, else it renders as an unknown character.
        invoiceGrid.Children.Add(new Label
        {
            Text = "\uF570",
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            FontSize = mediumSize,
            FontFamily = "FontAwesome",
        });
        var invoiceLabel = new Label
        {
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = mediumSize,
        };
        // Path walks through SelectedInvoiceType, so the label shows nothing until the model has a
        // selection.
        invoiceLabel.SetBinding(Label.TextProperty, "SelectedInvoiceType.Descr");
        Grid.SetColumn(invoiceLabel, 1);
        invoiceGrid.Children.Add(invoiceLabel);
        // Left and top margins only; the customer frame mirrors this with right and top, leaving
        // no doubled gap between the two tiles.
        var invoiceFrame = new Frame
        {
            Padding = new Thickness(8),
            Margin = new Thickness(4, 4, 0, 0),
            Content = invoiceGrid,
        };
        invoiceFrame.GestureRecognizers.Add(invoiceTap);
        Grid.SetColumn(invoiceFrame, 0);
        root.Children.Add(invoiceFrame);

        // Customer selector
        var customerTap = new TapGestureRecognizer();
        customerTap.SetBinding(TapGestureRecognizer.CommandProperty, "CustomerSelectCommand");
        var customerGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(20)),
                new ColumnDefinition(),
            },
        };
        customerGrid.Children.Add(new Label
        {
            Text = "\uF2B9",
            VerticalOptions = LayoutOptions.Center,
            FontSize = mediumSize,
            FontFamily = "FontAwesome",
        });
        var customerLabel = new Label
        {
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = mediumSize,
        };
        customerLabel.SetBinding(Label.TextProperty, "SelectedCustomer.FullName");
        Grid.SetColumn(customerLabel, 1);
        customerGrid.Children.Add(customerLabel);
        var customerFrame = new Frame
        {
            Padding = new Thickness(8),
            Margin = new Thickness(0, 4, 4, 0),
            Content = customerGrid,
        };
        customerFrame.GestureRecognizers.Add(customerTap);
        Grid.SetColumn(customerFrame, 1);
        root.Children.Add(customerFrame);

        // Payment types
        var paymentTypes = new CollectionView
        {
            SelectionMode = SelectionMode.Single,
            ItemTemplate = CreatePaymentTypeTemplate(),
        };
        // OneWayToSource pushes the user's pick into SelectedPayment, but changing SelectedPayment
        // in the model does not move the highlighted item.
        paymentTypes.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedPayment", BindingMode.OneWayToSource);
        paymentTypes.SetBinding(ItemsView.ItemsSourceProperty, "PaymentTypes");
        Grid.SetColumn(paymentTypes, 0);
        Grid.SetRow(paymentTypes, 1);
        root.Children.Add(paymentTypes);

        // Totals
        var totalsGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
            },
            Margin = DeviceInfo.Idiom == DeviceIdiom.Tablet ? new Thickness(5) : new Thickness(0),
            BackgroundColor = Color.FromArgb("#121212"),
        };
        // A keyless style added to the grid's resources acts as an implicit style for every Label
        // inside the totals grid.
        var totalsLabelStyle = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#d9d9d9") },
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.FontSizeProperty, Value = mediumSize },
            },
        };
        totalsGrid.Resources.Add(totalsLabelStyle);

        var totalValue = new Span
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = mediumSize,
        };
        // The leading space separates the value from the colon span, and C2 formats as currency
        // with two decimals in the current culture, for example 12.5 becomes " $12.50" under
        // en-US.
        totalValue.SetBinding(Span.TextProperty, new Binding("Total", stringFormat: " {0:C2}"));
        var totalCaption = new Span();
        // Translate returns object, so the caption is assigned through SetValue rather than the
        // string Text property.
        totalCaption.SetValue(Span.TextProperty, Translate("OrderTotal"));
        var totalLabel = new Label
        {
            FormattedText = new FormattedString
            {
                Spans =
                {
                    totalCaption,
                    new Span { Text = ":" },
                    totalValue,
                },
            },
        };
        totalsGrid.Children.Add(totalLabel);

        var balanceValue = new Span
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = mediumSize,
        };
        balanceValue.SetBinding(Span.TextProperty, new Binding("Balance", stringFormat: " {0:C2}"));
        // If MaterialRed is in neither dictionary, FindResource returns null and the span falls
        // back to its default colour.
        balanceValue.SetValue(Span.TextColorProperty, FindResource("MaterialRed"));
        var balanceCaption = new Span();
        balanceCaption.SetValue(Span.TextProperty, Translate("Remaining"));
        var balanceLabel = new Label
        {
            FormattedText = new FormattedString
            {
                Spans =
                {
                    balanceCaption,
                    new Span { Text = ":" },
                    balanceValue,
                },
            },
        };
        Grid.SetColumn(balanceLabel, 1);
        totalsGrid.Children.Add(balanceLabel);

        // Totals sit bottom-left under the payment list, while the buttons take the bottom-right
        // cell under the keypad.
        Grid.SetRow(totalsGrid, 2);
        Grid.SetColumn(totalsGrid, 0);
        root.Children.Add(totalsGrid);

        // Buttons
        var buttonsGrid = new Grid
        {
            RowSpacing = 0,
            ColumnSpacing = 5,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
            },
            Margin = new Thickness(0, 0, 0, 0),
        };
        var okButton = new Button
        {
            Text = "OK",
            Style = FindResource("PrimaryButton") as Style,
        };
        okButton.SetBinding(Button.CommandProperty, "PrintCommand");
        // OK goes in the right-hand column and Cancel in the left, regardless of the order they
        // are added.
        Grid.SetColumn(okButton, 1);
        buttonsGrid.Children.Add(okButton);

        var cancelButton = new Button();
        cancelButton.SetValue(Button.TextProperty, Translate("Cancel"));
        cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
        Grid.SetColumn(cancelButton, 0);
        buttonsGrid.Children.Add(cancelButton);

        Grid.SetRow(buttonsGrid, 2);
        Grid.SetColumn(buttonsGrid, 1);
        root.Children.Add(buttonsGrid);

        // Keypad
        var keyboard = new KeyboardView
        {
            Margin = DeviceInfo.Idiom == DeviceIdiom.Tablet ? new Thickness(3) : new Thickness(0),
        };
        // The first value applies in the light theme and the second in the dark theme.
        keyboard.SetAppTheme<object>(KeyboardView.KeyColorProperty, FindResource("Gray400"), Color.FromArgb("#292929"));
        Grid.SetColumn(keyboard, 1);
        Grid.SetRow(keyboard, 1);
        root.Children.Add(keyboard);

        // Busy indicator
        var indicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 50,
            HeightRequest = 50,
        };
        // All three properties follow IsBusy, so the spinner is shown, enabled and animating only
        // while the model is busy.
        indicator.SetBinding(IsEnabledProperty, "IsBusy");
        indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
        indicator.SetBinding(IsVisibleProperty, "IsBusy");
        indicator.SetAppTheme<object>(ActivityIndicator.ColorProperty, FindResource("IndicatorColor"), FindResource("DarkAccentColor"));
        // Spanning all 3 rows and 2 columns, and being added last, centres it over the whole panel
        // and draws it above the other children.
        Grid.SetRowSpan(indicator, 3);
        Grid.SetColumnSpan(indicator, 2);
        root.Children.Add(indicator);

        return root;
    }

    /// <summary>
    /// Page resources win over application ones. Null comes back when neither dictionary has the
    /// key or there is no current application. Callers casting with "as Style" then get null and
    /// keep the default style.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }

    private static object Translate(string key)
    {
        // No service provider is passed, so the extension must resolve the key from Text alone;
        // the result stays object-typed for SetValue.
        return new TranslateExtension { Text = key }.ProvideValue(null);
    }
}

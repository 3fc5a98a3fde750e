/*
 * Builds the payment-and-receipt screen in code and rebuilds it when the page switches between
 * landscape and portrait. OnSizeAllocated tracks the last orientation and installs a
 * ControlTemplate whose factory is CreatePaymentContent or CreatePaymentLayout.
 * CreatePaymentLayout stacks six rows: invoice type, customer, payment list, keypad, totals and
 * buttons, with a busy indicator laid over all of them. Every control binds by path to the page's
 * BindingContext, which the template root picks up through a TemplateBinding, so the model
 * supplies the commands, selections, totals and busy flag. Payment rows come from the
 * PaymentTypeTemplate resource through CreatePaymentTypeItem.
 */
namespace LanvaVel.Pages;

using LanvaVel.CustomControls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

public partial class PayAndReceiptPage : ContentPage
{
    /// <summary>
    /// Used as a ControlTemplate factory, so each call returns a fresh control tree and shares no
    /// controls with an earlier one.
    /// </summary>
    private Grid CreatePaymentLayout()
    {
        // Read once so every label and span below uses the same medium size.
        double mediumFontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

        // Five rows are fixed at 55+55+170+40+50 = 370, plus five 1-unit gaps, so 375 in all; the
        // star row for the payment list gets the rest, e.g. 425 on an 800-high page.
        var layout = new Grid
        {
            RowSpacing = 1,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(55)),
                new RowDefinition(new GridLength(55)),
                new RowDefinition(),
                new RowDefinition(new GridLength(170)),
                new RowDefinition(new GridLength(40)),
                new RowDefinition(new GridLength(50)),
            },
        };
        // Ties the root's context to the templated page's BindingContext, so every relative path
        // below resolves against the page's model and follows it when it is replaced.
        layout.SetBinding(BindingContextProperty, new TemplateBinding("BindingContext"));

        // Document type selector
        var invoiceFrame = new Frame
        {
            Padding = new Thickness(20, 0),
            Margin = new Thickness(4, 4, 4, 0),
        };
        Grid.SetRow(invoiceFrame, 0);
        // A tap anywhere in the frame runs the model's InvoiceSelectCommand, with no parameter.
        var invoiceTap = new TapGestureRecognizer();
        invoiceTap.SetBinding(TapGestureRecognizer.CommandProperty, "InvoiceSelectCommand");
        invoiceFrame.GestureRecognizers.Add(invoiceTap);
        // Column 0 is a fixed 20 units for the icon glyph and column 1 takes the rest for the
        // text.
        var invoiceGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(20)),
                new ColumnDefinition(),
            },
        };
        invoiceGrid.Children.Add(new Label
        {
            Text = "\uf570",
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            FontSize = mediumFontSize,
            FontFamily = "FontAwesome",
        });
        var invoiceLabel = new Label
        {
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = mediumFontSize,
        };
        // While SelectedInvoiceType is null the path cannot resolve and the label stays empty.
        invoiceLabel.SetBinding(Label.TextProperty, "SelectedInvoiceType.Descr");
        Grid.SetColumn(invoiceLabel, 1);
        invoiceGrid.Children.Add(invoiceLabel);
        invoiceFrame.Content = invoiceGrid;
        layout.Children.Add(invoiceFrame);

        // Customer selector
        var customerFrame = new Frame
        {
            Padding = new Thickness(20, 0),
            Margin = new Thickness(4, 4, 4, 0),
        };
        // Same frame, tap and icon arrangement as the invoice selector, placed one row lower and
        // bound to the customer command and name.
        Grid.SetRow(customerFrame, 1);
        var customerTap = new TapGestureRecognizer();
        customerTap.SetBinding(TapGestureRecognizer.CommandProperty, "CustomerSelectCommand");
        customerFrame.GestureRecognizers.Add(customerTap);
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
            Text = "\uf2b9",
            VerticalOptions = LayoutOptions.Center,
            FontSize = mediumFontSize,
            FontFamily = "FontAwesome",
        });
        var customerLabel = new Label
        {
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = mediumFontSize,
        };
        customerLabel.SetBinding(Label.TextProperty, "SelectedCustomer.FullName");
        Grid.SetColumn(customerLabel, 1);
        customerGrid.Children.Add(customerLabel);
        customerFrame.Content = customerGrid;
        layout.Children.Add(customerFrame);

        // Payment types
        var paymentList = new CollectionView
        {
            Margin = new Thickness(0, 10, 0, 0),
            SelectionMode = SelectionMode.Single,
        };
        Grid.SetRow(paymentList, 2);
        // TwoWay, so a tap writes SelectedPayment back to the model and a model change moves the
        // highlight; single mode allows at most one selected type.
        paymentList.SetBinding(SelectableItemsView.SelectedItemProperty,
            new Binding("SelectedPayment", BindingMode.TwoWay));
        paymentList.SetBinding(ItemsView.ItemsSourceProperty, "PaymentTypes");
        // Each item view is produced by CreatePaymentTypeItem.
        paymentList.ItemTemplate = new DataTemplate(CreatePaymentTypeItem);
        layout.Children.Add(paymentList);

        // Keypad
        var keyboard = new KeyboardView();
        Grid.SetRow(keyboard, 3);
        // Gray400 in the light theme and #292929 in the dark one; the as cast gives null if the
        // resource is not a Color.
        keyboard.SetAppThemeColor(KeyboardView.KeyColorProperty,
            FindResource("Gray400") as Color, Color.FromArgb("#292929"));
        layout.Children.Add(keyboard);

        // Totals
        var totalsGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
            },
            BackgroundColor = Color.FromArgb("#121212"),
        };
        Grid.SetRow(totalsGrid, 4);
        // The style has no key, so once added to totalsGrid.Resources it applies implicitly to
        // every Label inside this grid only.
        var totalsLabelStyle = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#d9d9d9") },
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                new Setter { Property = Label.FontSizeProperty, Value = mediumFontSize },
            },
        };
        totalsGrid.Resources.Add(totalsLabelStyle);

        var totalCaption = new Span();
        // Set once when the tree is built rather than bound, so the caption changes only when the
        // template is rebuilt.
        totalCaption.SetValue(Span.TextProperty, Translate("OrderTotal"));
        var totalValue = new Span
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = mediumFontSize,
        };
        // " {0:C2}" adds a leading space and formats as currency with two decimals in the current
        // culture; a Total of 12.5 under en-US shows " $12.50" after the caption and colon.
        totalValue.SetBinding(Span.TextProperty, new Binding("Total", stringFormat: " {0:C2}"));
        var totalLabel = new Label
        {
            FormattedText = new FormattedString
            {
                Spans = { totalCaption, new Span { Text = ":" }, totalValue },
            },
        };
        totalsGrid.Children.Add(totalLabel);

        var remainingCaption = new Span();
        remainingCaption.SetValue(Span.TextProperty, Translate("Remaining"));
        var remainingValue = new Span
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = mediumFontSize,
        };
        remainingValue.SetBinding(Span.TextProperty, new Binding("Balance", stringFormat: " {0:C2}"));
        // Only the remaining amount is coloured MaterialRed; its caption keeps the grid style's
        // colour.
        remainingValue.SetValue(Span.TextColorProperty, FindResource("MaterialRed"));
        var remainingLabel = new Label
        {
            FormattedText = new FormattedString
            {
                Spans = { remainingCaption, new Span { Text = ":" }, remainingValue },
            },
        };
        Grid.SetColumn(remainingLabel, 1);
        totalsGrid.Children.Add(remainingLabel);
        layout.Children.Add(totalsGrid);

        // Actions
        var buttonsGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
            },
            ColumnSpacing = 2,
        };
        Grid.SetRow(buttonsGrid, 5);
        var okButton = new Button { Text = "OK" };
        // OK sits in the right column and Cancel in the left; the columns are set explicitly, so
        // the order of adding does not matter.
        Grid.SetColumn(okButton, 1);
        okButton.SetBinding(Button.CommandProperty, "PrintCommand");
        buttonsGrid.Children.Add(okButton);
        var cancelButton = new Button();
        cancelButton.SetValue(Button.TextProperty, Translate("Cancel"));
        cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
        Grid.SetColumn(cancelButton, 0);
        buttonsGrid.Children.Add(cancelButton);
        layout.Children.Add(buttonsGrid);

        // Busy indicator
        var busyIndicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 50,
            HeightRequest = 50,
        };
        // IsBusy drives enabled, running and visible together, so the indicator takes up no space
        // when the model is idle.
        busyIndicator.SetBinding(IsEnabledProperty, "IsBusy");
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
        busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
        // Spanning all six rows, and being added last, keeps it centered over the whole layout and
        // drawn above the other children.
        Grid.SetRowSpan(busyIndicator, 6);
        busyIndicator.SetAppThemeColor(ActivityIndicator.ColorProperty,
            FindResource("IndicatorColor") as Color, FindResource("DarkAccentColor") as Color);
        layout.Children.Add(busyIndicator);

        return layout;
    }

    /// <summary>
    /// Null until the first valid size, so the first real allocation always installs a template.
    /// </summary>
    bool? isLandscape;

    /// <summary>
    /// Landscape gets the two-column layout (CreatePaymentContent), portrait the one-column layout
    /// (CreatePaymentLayout); the page's template is swapped only when the orientation flips.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Zero or negative sizes from early layout passes are skipped, and so is a resize that
        // keeps the orientation: 400x800 followed by 400x780 both give false and rebuild nothing.
        // A square size counts as portrait.
        if (width <= 0 || height <= 0 || isLandscape == width > height)
            return;
        isLandscape = width > height;
        // Swapping the template builds a new tree, so state held only in the old controls is lost;
        // bound values come back from the model.
        ControlTemplate = new ControlTemplate(isLandscape.Value ? CreatePaymentContent : CreatePaymentLayout);
    }

    /// <summary>The row of one payment type, from the page's PaymentTypeTemplate resource.</summary>
    private DataTemplate CreatePaymentTypeTemplate() => (DataTemplate)FindResource("PaymentTypeTemplate");

    /// <summary>
    /// Each call looks up the resource and asks it for a new view; the CollectionView calls it once
    /// per item it realizes.
    /// </summary>
    private object CreatePaymentTypeItem() => CreatePaymentTypeTemplate().CreateContent();
}

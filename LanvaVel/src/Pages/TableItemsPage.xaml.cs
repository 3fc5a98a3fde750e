/*
 * Builds the item list page's visual tree in code. The constructor registers a per-item row
 * template and a summary template in the page's resources, and puts a template on the extras
 * element. On each size change, the page switches the root's layout between a landscape builder
 * and a portrait builder. TransItemTemplate builds one grid per item. It binds display values to
 * the item and routes button taps to commands on the TableItemsPageModel found up the tree. Its
 * resource lookups search the elements in parentValues first, then the application resources.
 * parentValues must therefore be set before the template's loader runs.
 */
using LanvaVel.PageModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LanvaVel.Pages;

public partial class TableItemsPage : ContentPage
{
    /// <summary>
    /// Data template loader that creates the UI for each table item.
    /// </summary>
    bool? isLandscape;

    public TableItemsPage()
    {
        // Must run first, because it creates the named elements root and extras that this
        // constructor and OnSizeAllocated use.
        InitializeComponent();
        // The templates built in code, under the keys the layouts and mainList look up.
        object[] parents = { this };
        // The DataTemplate keeps a reference to LoadDataTemplate and calls it once per item,
        // producing a fresh row each time.
        Resources["TransItemTemplate"] = new DataTemplate(new TransItemTemplate { parentValues = parents }.LoadDataTemplate);
        Resources["sumsTemplate"] = new ControlTemplate(new TableSummaryTemplate { parentValues = parents }.LoadDataTemplate);
        extras.ControlTemplate = new ControlTemplate(new ExtrasTemplate().LoadDataTemplate);
    }

    /// <summary>
    /// Landscape gets the layout with the option buttons down both sides (TableItemsPage.LandscapeLayout),
    /// portrait the one with a button row under the list (TableItemsPage.PortraitLayout).
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Skips zero sizes, which occur before the first real layout pass. It also skips calls
        // where the orientation has not changed, so the template is rebuilt only on a switch. On
        // the first real call isLandscape is null, so the comparison is false and a layout is
        // built. For example, 800x400 sets true, and a later 900x400 returns early.
        if (width <= 0 || height <= 0 || isLandscape == width > height)
            return;
        isLandscape = width > height;
        // The method group is passed as the template's content factory. Assigning a new
        // ControlTemplate replaces the whole layout under root.
        root.ControlTemplate = new ControlTemplate(isLandscape.Value ? CreateTableItemsLayout : CreateTableItemsTemplateContent);
    }

    private sealed partial class TransItemTemplate
    {
        internal object[] parentValues;

        /// <summary>
        /// Each call builds an independent tree. Its BindingContext becomes the item being
        /// displayed, so paths like "posot" resolve against that item.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var row = new Grid
            {
                RowSpacing = 0,
                Style = FindResource("selectionBackground") as Style,
                ColumnSpacing = 0,
                HeightRequest = 60d,
                Margin = new Thickness(0d, 5d)
            };

            // Column 0 is a fixed 18 units wide for the stripe. The remaining width is shared
            // 18:70:18 among the left buttons, the texts and the right buttons. The two rows split
            // the height equally.
            var content = new Grid
            {
                Padding = new Thickness(0d, 3d),
                RowDefinitions =
                {
                    new RowDefinition(new GridLength(50d, GridUnitType.Star)),
                    new RowDefinition(new GridLength(50d, GridUnitType.Star))
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(18d)),
                    new ColumnDefinition(new GridLength(18d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(70d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(18d, GridUnitType.Star))
                }
            };

            var stripe = new Label
            {
                TextColor = FindResource("MaterialGreen") as Color,
                FontSize = 20d,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(stripe, 0);
            Grid.SetColumn(stripe, 0);
            // The stripe spans both rows, forming one colored bar down the left edge of the row.
            Grid.SetRowSpan(stripe, 2);
            stripe.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("IsReceipted", converter: FindResource("isReceiptedYellowStripe") as IValueConverter));
            stripe.SetBinding(Label.TextProperty,
                new Binding("IsEKSOFLIMENO", converter: FindResource("exoflimenoConverter") as IValueConverter));
            content.Children.Add(stripe);

            var quantityButton = new Button
            {
                Margin = new Thickness(0d, 0d, 0d, 1d),
                Padding = new Thickness(0d),
                FontSize = 14d,
                TextColor = Colors.Black,
                BackgroundColor = Colors.LightGray,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(quantityButton, 0);
            Grid.SetColumn(quantityButton, 1);
            // With posot = 2.5 this shows "2.50 X". The decimal separator follows the current
            // culture.
            quantityButton.SetBinding(Button.TextProperty, new Binding("posot", stringFormat: "{0:N2} X"));
            // Binding "." passes the whole item as the command parameter, so the shared command
            // knows which row was tapped.
            quantityButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            quantityButton.SetBinding(Button.CommandProperty, PageModelCommand("PosotCommand"));
            content.Children.Add(quantityButton);

            var courseButton = new Button
            {
                Margin = new Thickness(0d, 1d, 0d, 0d),
                BackgroundColor = Colors.LightGray,
                Padding = new Thickness(0d),
                FontSize = 13d,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(courseButton, 1);
            Grid.SetColumn(courseButton, 1);
            // Format "0" rounds to a whole number, so 1.6 shows as "Π: 2".
            courseButton.SetBinding(Button.TextProperty, new Binding("ypologar", stringFormat: "Π: {0:0}"));
            courseButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            courseButton.SetBinding(Button.CommandProperty, PageModelCommand("PareaCommand"));
            content.Children.Add(courseButton);

            var descriptionLabel = new Label
            {
                FontSize = 16d,
                Margin = new Thickness(4d, 0d, 0d, 0d)
            };
            Grid.SetRow(descriptionLabel, 0);
            Grid.SetColumn(descriptionLabel, 2);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("perig"));
            content.Children.Add(descriptionLabel);

            var extrasLabel = new Label
            {
                FontSize = 11d,
                Margin = new Thickness(4d, 0d, 0d, 0d),
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(extrasLabel, 1);
            Grid.SetColumn(extrasLabel, 2);
            extrasLabel.SetBinding(Label.TextProperty, new Binding("ExtrasAsString"));
            content.Children.Add(extrasLabel);

            var priceButton = new Button
            {
                FontSize = 14d,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Colors.LightGray,
                TextColor = Colors.Black,
                Padding = new Thickness(0d)
            };
            Grid.SetRow(priceButton, 0);
            Grid.SetColumn(priceButton, 3);
            // C2 formats as currency in the current culture with two decimals.
            priceButton.SetBinding(Button.TextProperty, new Binding("telaxia", stringFormat: "{0:C2}"));
            priceButton.SetBinding(Button.CommandProperty, PageModelCommand("PriceCommand"));
            priceButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // The path starts from the nearest ancestor ContentPage, not the item. Opacity
            // therefore follows the page's binding context, and the converter receives "0.6" as
            // its parameter.
            priceButton.SetBinding(VisualElement.OpacityProperty,
                new Binding("BindingContext.HasUserAccessToChangePrice",
                    converter: FindResource("Bool2OpacityConverter") as IValueConverter,
                    converterParameter: "0.6",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));
            content.Children.Add(priceButton);

            var editButton = new Button
            {
                Text = "\uf304",
                FontFamily = "FontAwesome",
                Padding = new Thickness(0d),
                FontSize = 11d,
                BackgroundColor = Colors.LightGray
            };
            Grid.SetColumn(editButton, 3);
            Grid.SetRow(editButton, 1);
            editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            editButton.SetBinding(Button.CommandProperty, PageModelCommand("EditItemCommand"));
            content.Children.Add(editButton);

            row.Children.Add(content);
            return row;
        }

        /// <summary>
        /// Finds the first ancestor whose BindingContext is a TableItemsPageModel. The commands are
        /// then resolved on the page model, while each row's own context stays the item.
        /// </summary>
        private static Binding PageModelCommand(string path) =>
            new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TableItemsPageModel)));

        /// <summary>
        /// Searches parentValues in array order, using only entries that are VisualElements with a
        /// Resources dictionary. It then falls back to the application resources and returns null
        /// when neither holds the key. Callers cast the result with "as", so a missing key gives a
        /// null style, color or converter.
        /// </summary>
        private object FindResource(string key)
        {
            if (parentValues != null)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue;

            return null;
        }
    }
}

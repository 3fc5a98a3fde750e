/*
 * Builds the order page's tablet split-view layout in code. It is a two-column grid with a 60-unit
 * navigation bar row under a star-sized content row. Panels that share a cell are told apart only
 * by their visibility bindings to the page model's flags. Each panel takes its binding context
 * from the nearest ContentPage ancestor, so the OrderPageModel members named in the bindings
 * resolve against the page's model. The nested template class hands this builder to its caller,
 * and each call returns a new grid.
 */
using LanvaVel.CustomControls;
using LanvaVel.PageModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace LanvaVel.Pages;

public partial class OrderPage : ContentPage
{
    private sealed partial class SplitViewTabletTemplate
    {
        /// <summary>
        /// Each load builds a fresh grid, so no controls are shared between template instances.
        /// </summary>
        internal object LoadDataTemplate() => CreateOrderLayout();
    }

    private static Grid CreateOrderLayout()
    {
        var layout = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star), new RowDefinition(new GridLength(60))),
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star))
        };
        // The whole grid is disabled while IsWorking is true, through the inverse converter. If
        // FindConverter returns null, the binding passes the value through unconverted.
        layout.SetBinding(VisualElement.IsEnabledProperty, new Binding(nameof(OrderPageModel.IsWorking), converter: FindConverter("InverseBoolCnv")));
        // Taking the templated parent's BindingContext gives the grid-level IsWorking binding its
        // source once the template is applied.
        layout.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));

        // Master and review both sit in cell (0,0). IsCategoriesVisible and IsReviewVisible decide
        // which of them shows.
        var master = new OrderMaster();
        Grid.SetColumn(master, 0);
        Grid.SetRow(master, 0);
        master.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderPageModel.IsCategoriesVisible));
        master.SetBinding(BindableObject.BindingContextProperty, PageBindingContext());
        layout.Children.Add(master);

        // Extras and details both land in column 1, row 0, where row 0 is the default. Their
        // visibility flags select which one is shown.
        var extras = new TemplatedView { Margin = new Thickness(3, 0) };
        Grid.SetColumn(extras, 1);
        // A dynamic resource lets the template follow any later replacement of the
        // "ExtrasWithLastItem" entry.
        extras.SetDynamicResource(TemplatedView.ControlTemplateProperty, "ExtrasWithLastItem");
        extras.SetBinding(BindableObject.BindingContextProperty, PageBindingContext());
        extras.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderPageModel.IsExtrasVisible));
        layout.Children.Add(extras);

        var details = new OrderDetails();
        Grid.SetColumn(details, 1);
        details.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderPageModel.IsItemsVisible));
        details.SetBinding(BindableObject.BindingContextProperty, PageBindingContext());
        layout.Children.Add(details);

        var review = new OrderReview();
        review.SetBinding(BindableObject.BindingContextProperty, PageBindingContext());
        Grid.SetColumn(review, 0);
        Grid.SetRow(review, 0);
        review.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderPageModel.IsReviewVisible));
        review.SetValue(OrderReview.ItemsViewStyleProperty, OrderReview.ItemsViewStyles.WithPiatoParea);

        // This grid is handed to the review's FooterProperty instead of being added to the layout.
        // It gives 35 units to the button and the rest to the totals.
        var footer = new Grid
        {
            ColumnSpacing = 0,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(35)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star))
            }
        };
        Grid.SetRow(footer, 2);

        var totals = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            Margin = new Thickness(5),
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Spacing = 0
        };
        Grid.SetColumn(totals, 1);

        var totalCaption = new Span { FontSize = 20 };
        // The caption is resolved once here through ProvideValue with a null service provider, so
        // it is a fixed string, not a binding.
        totalCaption.SetValue(Span.TextProperty, new TranslateExtension { Text = "OrderTotal" }.ProvideValue(null));
        var separator = new Span { Text = ": " };
        var sum = new Span { FontAttributes = FontAttributes.Bold, FontSize = 20 };
        // The currency format uses the current culture, so 12.5 shows with that culture's currency
        // symbol and usually two decimals.
        sum.SetBinding(Span.TextProperty, new Binding(nameof(OrderPageModel.OrderSum), stringFormat: "{0:C}"));
        var totalLabel = new Label
        {
            FormattedText = new FormattedString { Spans = { totalCaption, separator, sum } }
        };
        totals.Children.Add(totalLabel);

        var discountLabel = new Label();
        // The discount line appears only when HasDiscount is true.
        discountLabel.SetBinding(Label.TextProperty, nameof(OrderPageModel.DiscountPerig));
        discountLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderPageModel.HasDiscount));
        totals.Children.Add(discountLabel);
        footer.Children.Add(totals);

        var discountButton = new Button
        {
            ImageSource = new FontImageSource
            {
                FontFamily = "FontAwesome",
                Size = 12,
                Color = Colors.Black,
                Glyph = "\uF295"
            },
            Padding = new Thickness(0),
            FontFamily = "FontAwesome",
            CornerRadius = 7,
            HeightRequest = 30
        };
        Grid.SetColumn(discountButton, 0);
        discountButton.SetBinding(Button.CommandProperty, nameof(OrderPageModel.EkptosiCommand));
        footer.Children.Add(discountButton);

        review.SetValue(OrderReview.FooterProperty, footer);
        layout.Children.Add(review);

        // The nav bar spans both columns in the fixed 60-unit bottom row.
        var navBar = new TemplatedView();
        Grid.SetColumnSpan(navBar, 2);
        Grid.SetRow(navBar, 1);
        navBar.SetDynamicResource(TemplatedView.ControlTemplateProperty, "HorizontalNavBarTemplate");
        navBar.SetBinding(BindableObject.BindingContextProperty, PageBindingContext());
        layout.Children.Add(navBar);

        return layout;
    }

    /// <summary>
    /// Walks up to the nearest ContentPage and binds to its BindingContext. Until the element has
    /// such an ancestor, the binding has no source.
    /// </summary>
    private static Binding PageBindingContext() =>
        new Binding("BindingContext", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage)));

    /// <summary>
    /// Returns null when there is no current application, the key is absent, or the resource is not
    /// an IValueConverter.
    /// </summary>
    private static IValueConverter FindConverter(string key) =>
        Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) ? value as IValueConverter : null;
}

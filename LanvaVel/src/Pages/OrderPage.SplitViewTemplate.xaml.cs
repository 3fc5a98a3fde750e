/*
 * Builds the order page's split-view control template as a three-column grid. The first two
 * columns share the remaining width equally, and the third is a fixed 65-unit column for a
 * navigation bar. The root takes its context from the templated parent, while each panel binds to
 * the enclosing ContentPage's BindingContext. Panels that share a cell appear or hide through
 * boolean properties on that context, such as IsCategoriesVisible and IsReviewVisible. The review
 * panel receives a footer showing the order total, an optional discount line and a button bound to
 * EkptosiCommand.
 */
namespace LanvaVel.Pages;

using CommunityToolkit.Maui.Views;
using LanvaVel.PageModels;

using LanvaVel.ViewModels;
using FenteTia.Common;
using PrisaRix.Services.Payments.AppGateway;
using System.Diagnostics;
using System.Net.Http.Json;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Colors = Microsoft.Maui.Graphics.Colors;
using Path = System.IO.Path;

public partial class OrderPage : ContentPage
{
    #region Fields

    /// <summary>
    /// Resolves the page from App.provider on every access, and GetRequiredService throws if
    /// OrderPage is not registered.
    /// </summary>
    public static OrderPage Instance => App.provider.GetRequiredService<OrderPage>();

    #endregion Fields

    #region Templates

    /// <summary>
    /// The factory lambda runs each time the template is applied, so every use gets its own fresh
    /// set of controls.
    /// </summary>
    internal ControlTemplate CreateOrderContentTemplate() => new(() =>
    {
        // Returns a new Binding on each call, pointing at the nearest ContentPage ancestor's
        // BindingContext, so each child reads the page's model instead of the templated parent's.
        Binding PageContext() => new("BindingContext", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage)));

        var root = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(65)),
            },
        };
        // Enables the whole grid according to IsWorking passed through the InverseBoolCnv resource
        // converter; the cast yields null if the resource is not an IValueConverter.
        root.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWorking", converter: FindResource("InverseBoolCnv") as IValueConverter));
        root.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));

        var master = new OrderMaster();
        Grid.SetColumn(master, 0);
        Grid.SetRow(master, 0);
        // Master and review both occupy column 0, row 0, so the IsCategoriesVisible and
        // IsReviewVisible flags decide which one is shown.
        master.SetBinding(VisualElement.IsVisibleProperty, "IsCategoriesVisible");
        master.SetBinding(BindableObject.BindingContextProperty, PageContext());
        root.Children.Add(master);

        var extras = new TemplatedView
        {
            Margin = new Thickness(3, 0),
            ControlTemplate = FindResource("ExtrasWithLastItem") as ControlTemplate,
        };
        Grid.SetColumn(extras, 1);
        extras.SetBinding(BindableObject.BindingContextProperty, PageContext());
        // Extras and details share column 1 and switch through IsExtrasVisible and IsItemsVisible.
        extras.SetBinding(VisualElement.IsVisibleProperty, "IsExtrasVisible");
        root.Children.Add(extras);

        var details = new OrderDetails();
        Grid.SetColumn(details, 1);
        details.SetBinding(VisualElement.IsVisibleProperty, "IsItemsVisible");
        details.SetBinding(BindableObject.BindingContextProperty, PageContext());
        root.Children.Add(details);

        var review = new OrderReview();
        review.SetBinding(BindableObject.BindingContextProperty, PageContext());
        Grid.SetColumn(review, 0);
        Grid.SetRow(review, 0);
        review.SetBinding(VisualElement.IsVisibleProperty, "IsReviewVisible");
        review.SetValue(OrderReview.ItemsViewStyleProperty, OrderReview.ItemsViewStyles.WithPiatoParea);

        var titleSpan = new Span { FontSize = 20 };
        // The "OrderTotal" text is looked up once at build time, with no service provider passed.
        titleSpan.SetValue(Span.TextProperty, new TranslateExtension { Text = "OrderTotal" }.ProvideValue(null!));

        var sumSpan = new Span { FontAttributes = FontAttributes.Bold, FontSize = 20 };
        // The "{0:C}" format renders OrderSum as currency in the current culture, so 12.5 shows as
        // 12.50 with that culture's symbol.
        sumSpan.SetBinding(Span.TextProperty, new Binding("OrderSum", stringFormat: "{0:C}"));

        var totalLabel = new Label
        {
            FormattedText = new FormattedString
            {
                Spans = { titleSpan, new Span { Text = ": " }, sumSpan },
            },
        };

        var discountLabel = new Label();
        discountLabel.SetBinding(Label.TextProperty, "DiscountPerig");
        discountLabel.SetBinding(VisualElement.IsVisibleProperty, "HasDiscount");

        var summary = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            Margin = new Thickness(5),
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Spacing = 0,
            Children = { totalLabel, discountLabel },
        };
        Grid.SetColumn(summary, 1);

        var discountButton = new Button
        {
            ImageSource = new FontImageSource
            {
                FontFamily = "FontAwesome",
                Size = 12,
                Color = Colors.Black,
                Glyph = "\uF295",
            },
            Padding = new Thickness(0),
            FontFamily = "FontAwesome",
            CornerRadius = 7,
            HeightRequest = 30,
        };
        Grid.SetColumn(discountButton, 0);
        discountButton.SetBinding(Button.CommandProperty, "EkptosiCommand");

        // A 35-unit column holds the discount button and the star column holds the summary.
        var footer = new Grid
        {
            ColumnSpacing = 0,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(35)),
                new ColumnDefinition(GridLength.Star),
            },
        };
        // The row index only matters to whatever layout OrderReview places the footer in, since
        // the footer is handed to OrderReview rather than added to root.
        Grid.SetRow(footer, 2);
        footer.Children.Add(summary);
        footer.Children.Add(discountButton);

        // The footer is attached before the review panel is added to root.
        review.SetValue(OrderReview.FooterProperty, footer);
        root.Children.Add(review);

        var navBar = new TemplatedView
        {
            ControlTemplate = FindResource("VerticalNavBarTemplate") as ControlTemplate,
        };
        Grid.SetColumn(navBar, 2);
        Grid.SetRow(navBar, 0);
        navBar.SetBinding(BindableObject.BindingContextProperty, PageContext());
        root.Children.Add(navBar);

        return root;
    });

    #endregion Templates

}

namespace LanvaVel.Pages;

using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using LanvaVel.Core.Extensions;
using LanvaVel.Core.Helpers;
using LanvaVel.Core.Helpers.Json;
using LanvaVel.Core.Models.Errands;
using LanvaVel.Extensions;
using LanvaVel.PageModels;

using LanvaVel.Platforms;
using LanvaVel.Popups;
using LanvaVel.Resources.Strings;
using LanvaVel.Services.Proxy;
using LanvaVel.ViewModels;
using FenteTia.Common;
using PrisaRix.Hardware.Common.Peripherals;
using PrisaRix.Select.Xaml;
using PrisaRix.Services.Payments.AppGateway;
using System.Diagnostics;
using System.Net.Http.Json;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Colors = Microsoft.Maui.Graphics.Colors;
using Constants = LanvaVel.Constants;
using Path = System.IO.Path;

public partial class OrderPage : ContentPage
{
    #region ctor

    public OrderPage(OrderPageModel viewModel)
    {
        BindingContext = viewModel;

        InitializeComponent();

        orderPageModel = viewModel;

        playoutPanel.MainPage = this;

        // Any property change on the playout panel resets these sections to fill vertically and
        // turns on AutoSize, so layout is recomputed whenever the panel changes.
        playoutPanel.PropertyChanged += (s, e) =>
        {
            Debugger.Log(0, "Playout", "MyProperty changed: " + e.PropertyName);
            layout.AutoSize = true;
            LabelNgiCat.VerticalOptions = LayoutOptions.Fill;
            gridExtras.VerticalOptions= LayoutOptions.Fill;
            LabelPiato.VerticalOptions = LayoutOptions.Fill;
            gridItems.VerticalOptions = LayoutOptions.Fill;
            playOutLayout.VerticalOptions = LayoutOptions.Fill;
            VerticalNavBar.VerticalOptions = LayoutOptions.Fill;
        };

        (ie as StackBase)!.Spacing = 20;

        OrderPageModelHandler = new(orderPageModel,this);



        QuickActBtn_ManageAccount.Clicked += QuickActBtn_ManageAccount_Clicked;
        QuickActBtn_NavFoodItems.Clicked += QuickActBtn_NavFoodItems_Clicked;
        QuickActBtn_NavOffersOrExtra.Clicked += QuickActBtn_NavOffersOrExtra_Clicked;
        QuickActBtn_NavBeverage.Clicked += QuickActBtn_NavBeverage_Clicked;
        QuickActBtn_NavDeserts.Clicked += QuickActBtn_NavDeserts_Clicked;
        QuickActBtn_NavBook.Clicked += QuickActBtn_NavBook_Clicked;
        QuickActBtn_NavAll.Clicked += QuickActBtn_NavAll_Clicked;
        QuickActBtn_NavOrders.Clicked += QuickActBtn_NavOrders_Clicked;


        MenuBtn.Behaviors.Add(new TouchBehavior()
        {
            DefaultBackgroundColor = Colors.Transparent,
            PressedBackgroundColor = Colors.Transparent.WithAlpha(0.1f),
        });

        // Changing the selection returns the page model to the Idle action state.
        SortT.SelectionChanged += (s, e) =>
           {
               ((OrderPageModel)this.BindingContext).SetActionState(LanvaVel.PageModels.BasePageModel.UserActionState.Idle);
           };

        // Search entry events are routed straight to SortT, which owns search focus, query and
        // paging behaviour.
        SearchEntryPhone.Focused += SortT.WhenSearchIsFocused;
        SearchEntryPhone.Unfocused += SortT.OnFocusChanged;
        SearchEntryPhone.TextChanged += SortT.WhenSearchQueryUpdate;
        ShowMoreResultsButton.Clicked += SortT.ShowMoreClicked;

        CategorySort.SelectionChanged += CategorySortClicked;

        (PLatboForma as Layout)!.Loaded += (s, e) =>
        {
            (s as Layout)!.TryAddAlphaAnimation(0, 0.9, TimeSpan.FromMilliseconds(125), Easing.CubicOut);
        };

        this.Loaded += (s, e) =>
        {
            P.Debug("OrderPage Loaded Clg test");
        };
    }

    #endregion ctor

    #region Fields

    /// <summary>
    /// Resolved from the service provider on every access, so whether callers get one shared page
    /// depends on how OrderPage is registered.
    /// </summary>
    public static OrderPage Instance => App.provider.GetRequiredService<OrderPage>();

    public BasePageModel? SwitchablePageModel => switchablePageModel;

    #region ReadOnly

    private readonly OrderPageModel orderPageModel;
    private readonly OrderPageModelHandler OrderPageModelHandler;

    #endregion ReadOnly

    #endregion Fields

    #region Templates

    internal ControlTemplate CreateOrderContentTemplate() => new(() =>
    {
        // Each child rebinds to the enclosing ContentPage's BindingContext through FindAncestor,
        // so children see the page model even if the templated parent carries a different context.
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
        // Disables the whole template while the page model reports IsWorking, so no category,
        // extra, item or review control takes input during a pending operation; relies on an
        // InverseBoolCnv resource existing in page or application scope, otherwise the binding has
        // no converter.
        root.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWorking", converter: FindResource("InverseBoolCnv") as IValueConverter));
        // The root takes the templated parent's BindingContext so the IsWorking binding and child
        // bindings resolve against the host's context rather than the template's own.
        root.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));

        var master = new OrderMaster();
        Grid.SetColumn(master, 0);
        Grid.SetRow(master, 0);
        // Categories and review share column 0, row 0; only the Is*Visible flags keep them from
        // overlapping, so the page model is expected to show one at a time.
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
        // Extras and details likewise share column 1 and depend on IsExtrasVisible and
        // IsItemsVisible for which one appears.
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
        // The markup extension is invoked by hand with a null service provider, so the title text
        // is resolved once when the template is built and does not follow later changes of
        // language.
        titleSpan.SetValue(Span.TextProperty, ((Microsoft.Maui.Controls.Xaml.IMarkupExtension)new TranslateExtension { Text = "OrderTotal" }).ProvideValue(null!));

        var sumSpan = new Span { FontAttributes = FontAttributes.Bold, FontSize = 20 };
        // OrderSum is formatted as currency using the current culture, which decides symbol and
        // decimal separator.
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
        // The discount button sits in the fixed 35-unit column and the summary in the star column
        // beside it.
        Grid.SetColumn(discountButton, 0);
        discountButton.SetBinding(Button.CommandProperty, "EkptosiCommand");

        var footer = new Grid
        {
            ColumnSpacing = 0,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(35)),
                new ColumnDefinition(GridLength.Star),
            },
        };
        // The footer is placed on row 2 of whatever grid OrderReview puts it into.
        Grid.SetRow(footer, 2);
        footer.Children.Add(summary);
        footer.Children.Add(discountButton);

        // The footer is handed to OrderReview as a property value, so its bindings resolve against
        // the context OrderReview gives it.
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

    /// <summary>
    /// Looks up the page's own resources first, then the application's; a missing key yields null,
    /// and the casts in the template then leave ControlTemplate or converter unset rather than
    /// throwing.
    /// </summary>
    private object? FindResource(string key) =>
        Resources.TryGetValue(key, out var value) ? value
        : Application.Current?.Resources.TryGetValue(key, out value) == true ? value
        : null;

    #endregion Templates

    #region Overrides

    /// <summary>
    /// Deliberately empty and without a base call, so the base size-allocation handling does not
    /// run for this page.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
    }

    #endregion Overrides
}

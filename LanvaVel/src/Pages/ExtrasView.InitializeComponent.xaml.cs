/*
 * Builds the extras view in code: a button bar whose buttons are bound to modifier commands, a
 * category strip whose row height and visibility follow IsExtrasGroupVisible, and a drawable list
 * bound to CurrentExtras.
 */
using CommunityToolkit.Maui.Views;
using LanvaVel.Views;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using LanvaVel.Converters;
using LanvaVel.CustomControls;

namespace LanvaVel.Pages;

public partial class ExtrasView : ContentView
{
    ExtrasView ExtraViewPage;
    Grid rootGrid;
    CollectionViewDrawable extrasDrawableCollectionView;

    private void InitializeComponent()
    {
        Microsoft.Maui.Controls.Internals.INameScope nameScope = Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this) ?? new Microsoft.Maui.Controls.Internals.NameScope();
        Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);

        ExtraViewPage = this;
        nameScope.RegisterName("ExtraViewPage", this);
        StyleId ??= "ExtraViewPage";

        rootGrid = new Grid { RowSpacing = 1, ColumnSpacing = 0 };
        nameScope.RegisterName("rootGrid", rootGrid);
        rootGrid.StyleId ??= "rootGrid";

        extrasDrawableCollectionView = new CollectionViewDrawable();
        nameScope.RegisterName("extrasDrawableCollectionView", extrasDrawableCollectionView);
        extrasDrawableCollectionView.StyleId ??= "extrasDrawableCollectionView";

        // Resources
        var boolInverter = new NegateBooleanConverter();
        var favBool2Color = new Bool2ColorConverter();
        favBool2Color.SetValue(Bool2ColorConverter.TrueColorProperty, Application.Current.Resources["MaterialGreen"]);
        favBool2Color.SetValue(Bool2ColorConverter.FalseColorProperty, Colors.White);
        var boll2GridExtasGroup = new BooleanToGridLengthConverter
        {
            OnTrue = new GridLength(40),
            OnFalse = new GridLength(0),
        };

        var converters = new ResourceDictionary
        {
            { "BoolInverter", boolInverter },
            { "FavBool2Color", favBool2Color },
            { "Boll2GridExtasGroup", boll2GridExtasGroup },
        };

        BackgroundColor = Colors.LightGray;
        Resources.Add(converters);

        var extraView2Template = new DataTemplate(new ExtraItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
        Resources.Add("ExtraView2", extraView2Template);

        // Rows
        var extrasGroupRow = new RowDefinition();
        extrasGroupRow.SetBinding(RowDefinition.HeightProperty, new Binding("IsExtrasGroupVisible", converter: boll2GridExtasGroup));

        rootGrid.RowDefinitions.Add(new RowDefinition(new GridLength(50)));
        rootGrid.RowDefinitions.Add(extrasGroupRow);
        rootGrid.RowDefinitions.Add(new RowDefinition(new GridLength(80, GridUnitType.Star)));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        // Modifier buttons
        var modifiersScroll = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            VerticalScrollBarVisibility = ScrollBarVisibility.Never,
        };
        Grid.SetRow(modifiersScroll, 0);

        var modifiersStack = new HorizontalStackLayout();

        var buttonStyle = new Style(typeof(Button));
        buttonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Transparent });
        buttonStyle.Setters.Add(new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold });
        buttonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 11d });
        buttonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 45d });
        buttonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(1, 3) });
        modifiersStack.Resources.Add(buttonStyle);

        void AddModifierButton(Button button)
        {
            button.SetAppThemeColor(Button.TextColorProperty, Colors.Black, Colors.White);
            modifiersStack.Children.Add(button);
        }

        Button CreateModifierButton(string textKey, string checkedPath, string commandPath)
        {
            var button = new Button();
            button.SetValue(Button.TextProperty, Translate(textKey));
            button.SetBinding(VisualElement.BackgroundProperty, new Binding(checkedPath, converter: favBool2Color));
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        var newModifierButton = new Button
        {
            Text = "+",
            WidthRequest = 50,
            BorderWidth = 1,
            FontSize = 22,
        };
        newModifierButton.SetBinding(Button.CommandProperty, "NewModifierCommand");
        AddModifierButton(newModifierButton);

        AddModifierButton(CreateModifierButton("With", "WithModifierIsChecked", "WithModifierCommand"));
        AddModifierButton(CreateModifierButton("Without", "WithoutModifierIsChecked", "WithoutModifierCommand"));
        AddModifierButton(CreateModifierButton("Mutch", "MuchModifierIsChecked", "MuchModifierCommand"));
        AddModifierButton(CreateModifierButton("Little", "LittleModifierIsChecked", "LittleModifierCommand"));
        AddModifierButton(CreateModifierButton("Only", "OnlyModifierIsChecked", "OnlyModifierCommand"));
        AddModifierButton(CreateModifierButton("NoPrice", "NoPriceModifierIsChecked", "NoPriceModifierCommand"));

        modifiersScroll.Content = modifiersStack;
        rootGrid.Children.Add(modifiersScroll);

        // Extra categories
        var categoriesGrid = new Grid { HeightRequest = 40 };
        Grid.SetRow(categoriesGrid, 1);

        var categoriesView = new CollectionView();
        categoriesView.SetBinding(ItemsView.ItemsSourceProperty, "ExtraCategs");
        categoriesView.ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems;
        categoriesView.ItemsLayout = LinearItemsLayout.Horizontal;
        categoriesView.SelectionMode = SelectionMode.Single;
        categoriesView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedExtraCateg", BindingMode.OneWay));
        categoriesView.SetBinding(VisualElement.IsVisibleProperty, "IsExtrasGroupVisible");
        categoriesView.ItemTemplate = CreateCategoryTemplate();

        categoriesGrid.Children.Add(categoriesView);
        rootGrid.Children.Add(categoriesGrid);

        // Extras
        Grid.SetRow(extrasDrawableCollectionView, 2);
        extrasDrawableCollectionView.SetValue(CollectionViewDrawable.DrawableTypeProperty, typeof(ExtrasCollectionViewDrawable));
        extrasDrawableCollectionView.SetBinding(CollectionViewDrawable.ItemsProperty, "CurrentExtras");
        rootGrid.Children.Add(extrasDrawableCollectionView);

        Content = rootGrid;
    }

    private static object Translate(string key)
    {
        // Resolves the translation key immediately, passing a null service provider.
        return new TranslateExtension { Text = key }.ProvideValue(null);
    }
}

/*
 * Builds the portrait content of the table items page in code: a three-row grid with a templated
 * item list, a sums area and a row of command buttons, plus a busy indicator laid over the top two
 * rows. The grid takes its binding context from the templated parent, so every path bound below,
 * such as IsWorking and the command names, resolves against that context. Each button gets
 * translated text, a shared style, a font glyph icon and a command binding, and two are also gated
 * by access flags. Resources are looked up on the page first, then on the application.
 */
using LanvaVel.PageModels;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Shapes;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Page = Microsoft.Maui.Controls.Page;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace LanvaVel.Pages
{
    public partial class TableItemsPage : ContentPage
    {
        private Grid CreateTableItemsTemplateContent()
        {
            var grid = new Grid
            {
                RowSpacing = 1,
                Padding = new Thickness(0, 4, 0, 0)
            };
            // Needed because this grid is template content; without it the IsWorking and command
            // bindings would have no source.
            grid.SetBinding(BindableObject.BindingContextProperty,
                new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
            // The whole grid is disabled while IsWorking is true, because BoolInverter flips the
            // flag.
            grid.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("IsWorking", converter: (IValueConverter)LookupResource("BoolInverter")));

            // The star row gets whatever height remains after the fixed 40 and 60 rows; being the
            // only star row, its factor of 80 does not change its share.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });

            // The ControlTemplate comes from resources; if the key is missing, the lookup returns
            // null and the view has no template.
            var mainList = new ContentView { ControlTemplate = (ControlTemplate)LookupResource("mainList") };
            Grid.SetRow(mainList, 0);
            grid.Children.Add(mainList);

            var sums = new ContentView { ControlTemplate = (ControlTemplate)LookupResource("sumsTemplate") };
            Grid.SetRow(sums, 1);
            grid.Children.Add(sums);

            var buttons = new FlexLayout { Direction = FlexDirection.Row };
            Grid.SetRow(buttons, 2);

            buttons.Children.Add(CreateStyledOptionButton("Back", "\uF053", "BackCommand"));
            buttons.Children.Add(CreateStyledOptionButton("Eksoflisi", "\uF153", "EksoflisiCommand"));

            var receiptButton = CreateStyledOptionButton("Receipt", "\uF543", "ReceiptCommand");
            // Receipt and Delete are enabled and dimmed according to the user's access flags on
            // the bound context.
            BindAccess(receiptButton, "UserAccess.EKDOSH_APOD");
            buttons.Children.Add(receiptButton);

            var deleteButton = CreateStyledOptionButton("Delete", "\uF1F8", "DeleteCommand");
            BindAccess(deleteButton, "UserAccess.DeleteItem");
            buttons.Children.Add(deleteButton);

            buttons.Children.Add(CreateStyledOptionButton("TableOrderState_MoveItems", "\uF064", "MoveItemsCommand"));
            buttons.Children.Add(CreateStyledOptionButton("TableOrderState_NewOrder", "\uF067", "NewOrderCommand"));
            buttons.Children.Add(CreateStyledOptionButton("TableOrderState_More", "\uF141", "MoreChoicesCommand"));

            grid.Children.Add(buttons);

            var indicator = new ActivityIndicator
            {
                WidthRequest = 50,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Spanning rows 0 and 1 centers the indicator over the list and sums; it is added
            // last, so it draws above them.
            Grid.SetRowSpan(indicator, 2);
            indicator.SetAppThemeColor(ActivityIndicator.ColorProperty,
                (Color)LookupResource("IndicatorColor"),
                (Color)LookupResource("DarkAccentColor"));
            // All three properties follow IsWorking, so the indicator is hidden and stopped when
            // idle.
            indicator.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWorking"));
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsWorking"));
            indicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWorking"));
            grid.Children.Add(indicator);

            return grid;
        }

        private Button CreateStyledOptionButton(string textKey, string glyph, string commandPath)
        {
            var button = new Button();
            SetTranslated(button, Button.TextProperty, textKey);
            button.Style = (Style)LookupResource("OptionButtonBtn");
            button.ImageSource = new FontImageSource
            {
                Size = 19,
                Color = Colors.Black,
                FontFamily = "FontAwesome",
                Glyph = glyph
            };
            // The command path resolves against the binding context the button inherits from the
            // grid.
            button.SetBinding(Button.CommandProperty, new Binding(commandPath));
            return button;
        }

        private void BindAccess(Button button, string accessPath)
        {
            button.SetBinding(VisualElement.IsEnabledProperty, new Binding(accessPath));
            // The same access path drives opacity through Bool2OpacityConverter, with "0.6" as the
            // converter parameter.
            button.SetBinding(VisualElement.OpacityProperty,
                new Binding(accessPath,
                    converter: (IValueConverter)LookupResource("Bool2OpacityConverter"),
                    converterParameter: "0.6"));
        }

        private static void SetTranslated(BindableObject target, BindableProperty property, string key)
        {
            // ProvideValue receives a null service provider, and its result may be a binding,
            // which keeps the text live, or a plain value that is set once.
            object value = new TranslateExtension { Text = key }.ProvideValue(null);
            if (value is BindingBase binding)
                target.SetBinding(property, binding);
            else
                target.SetValue(property, value);
        }

        private object LookupResource(string key)
        {
            // Page resources win over application resources with the same key; null is returned
            // when neither has the key.
            if (Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}

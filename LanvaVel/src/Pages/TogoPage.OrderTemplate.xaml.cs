/*
 * Builds the visual tree for one order tile in code: a fixed-width transparent frame holding a
 * three-row grid with an icon, a currency-formatted total, a description and a hidden accent bar.
 * The two text labels bind to CurrentOrder members, so the tile shows whatever order sits in the
 * binding context it receives. The named children are registered in a name scope on the frame, so
 * they can be found by name from it.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace LanvaVel.Pages;

public partial class TogoPage : ContentPage
{
    private sealed partial class OrderTemplate
    {
        internal object LoadDataTemplate()
        {
            var frame = new Frame
            {
                Padding = new Thickness(5),
                WidthRequest = 80,
                Margin = new Thickness(0),
                BackgroundColor = Colors.Transparent
            };
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                }
            };

            var lblIcon = new Label
            {
                StyleId = "lblIcon",
                Text = "\uf540",
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = "FontAwesome",
                FontSize = 20
            };
            var lblTotal = new Label
            {
                StyleId = "lblTotal",
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            var lblDescr = new Label
            {
                StyleId = "lblDescr",
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            var selectionBox = new BoxView
            {
                StyleId = "selectionBox",
                HeightRequest = 3,
                VerticalOptions = LayoutOptions.End
            };

            // Each call makes a new scope. Registering the same name twice in one scope throws, so
            // scopes cannot be shared between tiles.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(frame, nameScope);
            nameScope.RegisterName("lblIcon", lblIcon);
            nameScope.RegisterName("lblTotal", lblTotal);
            nameScope.RegisterName("lblDescr", lblDescr);
            nameScope.RegisterName("selectionBox", selectionBox);

            Grid.SetRow(lblIcon, 0);
            grid.Children.Add(lblIcon);

            Grid.SetRow(lblTotal, 1);
            // The path resolves against the tile's binding context. For example, an OrderSum of
            // 12.5 shows as currency in the current culture with two decimals, such as $12.50.
            lblTotal.SetBinding(Label.TextProperty, new Binding("CurrentOrder.OrderSum", stringFormat: "{0:C2}"));
            grid.Children.Add(lblTotal);

            // Total sits in row 1, description and accent bar in row 2; the bar stays at the
            // bottom through VerticalOptions End.
            Grid.SetRow(lblDescr, 2);
            lblDescr.SetBinding(Label.TextProperty, new Binding("CurrentOrder.OrderDescr"));
            grid.Children.Add(lblDescr);

            Grid.SetRow(selectionBox, 2);
            // This is read once, when the tile is built. It throws if Application.Current is null,
            // if the key is missing, or if the value is not a Color.
            var accentColor = (Color)Application.Current!.Resources["DarkAccentColor"];
            // The same color is given for light and dark themes, so the bar looks alike in both.
            selectionBox.SetAppThemeColor(BoxView.ColorProperty, accentColor, accentColor);
            // The bar starts hidden, and nothing in this method shows it.
            selectionBox.IsVisible = false;
            grid.Children.Add(selectionBox);

            // The frame is the root and carries the name scope, so it is what gets returned.
            frame.Content = grid;
            return frame;
        }
    }
}

/*
 * Builds in code the visual tree for one extra item: a frame whose background follows the item's
 * IsChecked value, holding a description label and a "+" label. Tapping either label runs a
 * command on the nearest ancestor binding context of type ExtrasPageModel and passes the item
 * itself. The converter resource is looked up first in parentValues, then in the application
 * resources.
 */
using LanvaVel.PageModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace LanvaVel.Pages {

    public partial class ExtrasView : ContentView {
        private sealed partial class ExtraItemTemplate {
            /// <summary>
            /// Searched in order by FindResource; when null, only application resources are
            /// consulted.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate() {
                var frame = new Frame {
                    HeightRequest = 60,
                    Margin = new Thickness(2),
                    Padding = new Thickness(0),
                    HasShadow = false
                };
                // If FavBool2Color is not found, the as cast yields null and the binding passes
                // IsChecked through with no conversion.
                frame.SetBinding(VisualElement.BackgroundProperty, new Binding("IsChecked", converter: FindResource("FavBool2Color") as IValueConverter));

                // The star column is the only proportional one, so it takes all width left after
                // the fixed 45-unit "+" column.
                var grid = new Grid {
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition(new GridLength(80, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(45))
                    }
                };

                var descriptionLabel = new Label {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("DescriptionWithQuantityAndPrice"));
                var extraTap = new TapGestureRecognizer();
                // The item's binding context is the extra itself, so the command must come from
                // the ancestor page model; the "." binding sends the whole item as the parameter.
                extraTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ExtraCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ExtrasPageModel))));
                extraTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                descriptionLabel.GestureRecognizers.Add(extraTap);
                grid.Children.Add(descriptionLabel);

                var plusLabel = new Label {
                    Text = "+",
                    FontSize = 23,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(plusLabel, 1);
                var plusTap = new TapGestureRecognizer();
                // Same lookup as the description tap, but bound to PlusExtraCommand.
                plusTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PlusExtraCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ExtrasPageModel))));
                plusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                plusLabel.GestureRecognizers.Add(plusTap);
                grid.Children.Add(plusLabel);

                frame.Content = grid;
                return frame;
            }

            /// <summary>
            /// The first matching element wins; entries that are not VisualElements are skipped,
            /// and null comes back when no source has the key.
            /// </summary>
            private object FindResource(string key) {
                if (parentValues != null) {
                    foreach (var value in parentValues) {
                        if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                            return resource;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appResource))
                    return appResource;
                return null;
            }
        }
    }
}

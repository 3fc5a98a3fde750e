/*
 * Builds, in code, a data template's visual tree: a grid whose upper row holds an ExtrasView
 * spanning both columns, and a lower row with Cancel and OK buttons side by side. The grid takes
 * its binding context from the templated parent, so the view's Extras binding and both command
 * bindings resolve against that object. Button captions come from TranslateExtension.
 */
namespace LanvaVel.Pages;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using LanvaVel.Converters;
using LanvaVel.PageModels;


public partial class TableItemsPage : global::Microsoft.Maui.Controls.ContentPage
{
    private sealed partial class ExtrasTemplate
    {
        internal object LoadDataTemplate()
        {
            Grid grid = new Grid { RowSpacing = 5.0 };
            // Children inherit this context, so the relative paths below depend on the templated
            // parent's BindingContext exposing Extras and both commands.
            grid.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
            grid.RowDefinitions.Add(new RowDefinition());
            // The first row keeps the default star height and takes the remaining space, while the
            // button row is fixed at 50 units.
            grid.RowDefinitions.Add(new RowDefinition(new GridLength(50.0)));
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)));
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)));

            ExtrasView extrasView = new ExtrasView();
            Grid.SetColumnSpan(extrasView, 2);
            extrasView.SetBinding(BindableObject.BindingContextProperty, nameof(TableItemsPageModel.Extras));
            grid.Children.Add(extrasView);

            Button cancelButton = new Button();
            Grid.SetRow(cancelButton, 1);
            Grid.SetColumn(cancelButton, 0);
            cancelButton.SetValue(Button.TextProperty, Translate("Cancel"));
            cancelButton.SetBinding(Button.CommandProperty, nameof(TableItemsPageModel.CancelExtraCommand));
            cancelButton.FontSize = 18.0;
            grid.Children.Add(cancelButton);

            Button okButton = new Button();
            Grid.SetRow(okButton, 1);
            Grid.SetColumn(okButton, 1);
            okButton.SetValue(Button.TextProperty, Translate("OK"));
            // Without a current application or a "Primary" resource, the OK button keeps its
            // default background.
            if (Application.Current != null && Application.Current.Resources.TryGetValue("Primary", out object primary))
            {
                okButton.SetValue(VisualElement.BackgroundColorProperty, primary);
            }
            okButton.SetBinding(Button.CommandProperty, nameof(TableItemsPageModel.OkExtraCommand));
            okButton.FontSize = 18.0;
            grid.Children.Add(okButton);

            return grid;
        }

        private static object Translate(string text)
        {
            TranslateExtension translateExtension = new TranslateExtension();
            translateExtension.Text = text;
            // No service provider is passed, so this works only while the extension's ProvideValue
            // does not use one.
            return ((IMarkupExtension)translateExtension).ProvideValue(null!);
        }
    }
}

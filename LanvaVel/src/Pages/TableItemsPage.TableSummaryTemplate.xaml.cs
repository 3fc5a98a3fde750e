/*
 * Builds, in code, a horizontal summary row with a select-all button, four titled labels for the
 * table name and the total, remaining and selected sums, and a filter button. LoadDataTemplate
 * creates and binds the views, then returns the StackLayout as the template root. Converters and
 * colors come from FindResource, which searches parentValues before the application resources, and
 * captions come from Translate.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using LanvaVel.CustomControls;

namespace LanvaVel.Pages;

public partial class TableItemsPage : global::Microsoft.Maui.Controls.ContentPage
{
	private sealed partial class TableSummaryTemplate
	{
		/// <summary>
		/// FindResource searches these in order, reading each VisualElement's Resources or each
		/// ResourceDictionary directly and skipping any other entry; when the array is null, only
		/// application resources are searched.
		/// </summary>
		internal object[] parentValues;

		/// <summary>
		/// Every call builds a new set of views, so each templated instance gets its own row.
		/// </summary>
		internal object LoadDataTemplate()
		{
			var selectAllButton = new Microsoft.Maui.Controls.Button();
			var tableLabel = new LanvaVel.CustomControls.TitleLabel();
			var totalLabel = new LanvaVel.CustomControls.TitleLabel();
			var remainingLabel = new LanvaVel.CustomControls.TitleLabel();
			var selectedTotalLabel = new LanvaVel.CustomControls.TitleLabel();
			var pareaFilterButton = new Microsoft.Maui.Controls.Button();
			var stackLayout = new Microsoft.Maui.Controls.StackLayout();

			stackLayout.SetValue(Microsoft.Maui.Controls.StackLayout.OrientationProperty, Microsoft.Maui.Controls.StackOrientation.Horizontal);
			// The TemplateBinding gives the row the BindingContext of the templated parent, so
			// every plain Binding below resolves against that object's properties.
			stackLayout.SetBinding(Microsoft.Maui.Controls.BindableObject.BindingContextProperty, new TemplateBinding("BindingContext"));

			// If the converter key is not found, FindResource returns null and the cast passes it
			// on, so the binding runs without a converter and shows the raw value.
			selectAllButton.SetBinding(Microsoft.Maui.Controls.Button.TextProperty, new Binding("AreAllSelected", converter: (IValueConverter)FindResource("AreAllSelectedCheckBox")));
			selectAllButton.SetValue(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Microsoft.Maui.Graphics.Colors.Transparent);
			selectAllButton.SetValue(Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, 48.0);
			selectAllButton.SetValue(Microsoft.Maui.Controls.Button.PaddingProperty, new Microsoft.Maui.Thickness(0));
			selectAllButton.SetValue(Microsoft.Maui.Controls.Button.FontSizeProperty, 22.0);
			selectAllButton.SetValue(Microsoft.Maui.Controls.Button.FontFamilyProperty, "FontAwesome");
			selectAllButton.SetBinding(Microsoft.Maui.Controls.Button.CommandProperty, new Binding("SelectAllCommand"));
			selectAllButton.SetBinding(Microsoft.Maui.Controls.Button.TextColorProperty, new Binding("AreAllSelected", converter: (IValueConverter)FindResource("bool2ColorConverter")));

			tableLabel.SetValue(LanvaVel.CustomControls.TitleLabel.TitleProperty, Translate("TableCaption"));
			// Each of the four labels binds its orientation to PortraitOrientation through the
			// same converter resource.
			tableLabel.SetBinding(Microsoft.Maui.Controls.StackLayout.OrientationProperty, new Binding("PortraitOrientation", converter: (IValueConverter)FindResource("IsPortrait2Orientation")));
			tableLabel.SetBinding(LanvaVel.CustomControls.TitleLabel.TextProperty, new Binding("TableName"));
			// SetAppThemeColor uses black under the light theme and the given hex color under the
			// dark theme.
			tableLabel.SetAppThemeColor(LanvaVel.CustomControls.TitleLabel.TextColorProperty, Colors.Black, Color.FromArgb("#d9d9d9"));
			tableLabel.SetBinding(LanvaVel.CustomControls.TitleLabel.TextFontSizeProperty, new Binding("TableNameFontSize"));

			totalLabel.SetValue(LanvaVel.CustomControls.TitleLabel.TitleProperty, Translate("TableOrderState_Total"));
			totalLabel.SetAppThemeColor(LanvaVel.CustomControls.TitleLabel.TextColorProperty, Colors.Black, Color.FromArgb("#d9d9d9"));
			totalLabel.SetBinding(Microsoft.Maui.Controls.StackLayout.OrientationProperty, new Binding("PortraitOrientation", converter: (IValueConverter)FindResource("IsPortrait2Orientation")));
			// The "{0:C}" format renders the sum as currency for the current culture, so 12.5
			// shows as "$12.50" under en-US.
			totalLabel.SetBinding(LanvaVel.CustomControls.TitleLabel.TextProperty, new Binding("TotalSum", stringFormat: "{0:C}"));

			remainingLabel.SetValue(LanvaVel.CustomControls.TitleLabel.TitleProperty, Translate("Remaining"));
			// Unlike the other labels, this color comes from a single resource and does not change
			// with the app theme.
			remainingLabel.SetValue(LanvaVel.CustomControls.TitleLabel.TextColorProperty, FindResource("MaterialRed"));
			remainingLabel.SetBinding(Microsoft.Maui.Controls.StackLayout.OrientationProperty, new Binding("PortraitOrientation", converter: (IValueConverter)FindResource("IsPortrait2Orientation")));
			remainingLabel.SetBinding(LanvaVel.CustomControls.TitleLabel.TextProperty, new Binding("RemainingSum", stringFormat: "{0:C}"));

			selectedTotalLabel.SetValue(LanvaVel.CustomControls.TitleLabel.TitleProperty, Translate("TableOrderState_Choice"));
			selectedTotalLabel.SetAppThemeColor(LanvaVel.CustomControls.TitleLabel.TextColorProperty, Colors.Black, Color.FromArgb("#d9d9d9"));
			selectedTotalLabel.SetBinding(Microsoft.Maui.Controls.StackLayout.OrientationProperty, new Binding("PortraitOrientation", converter: (IValueConverter)FindResource("IsPortrait2Orientation")));
			selectedTotalLabel.SetBinding(LanvaVel.CustomControls.TitleLabel.TextProperty, new Binding("SelectedTotalSum", stringFormat: "{0:C}"));

			pareaFilterButton.SetBinding(Microsoft.Maui.Controls.Button.TextProperty, new Binding("PareaFilterText"));
			pareaFilterButton.SetValue(Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, 60.0);
			pareaFilterButton.SetValue(Microsoft.Maui.Controls.Button.FontSizeProperty, 12.0);
			pareaFilterButton.SetValue(Microsoft.Maui.Controls.Button.PaddingProperty, new Microsoft.Maui.Thickness(1));
			// The filter button is hidden whenever HasParees is false.
			pareaFilterButton.SetBinding(Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, new Binding("HasParees"));
			pareaFilterButton.SetBinding(Microsoft.Maui.Controls.Button.CommandProperty, new Binding("btnPAREAFilterCommand"));

			// The order of these additions sets the left-to-right order of the row.
			stackLayout.Children.Add(selectAllButton);
			stackLayout.Children.Add(tableLabel);
			stackLayout.Children.Add(totalLabel);
			stackLayout.Children.Add(remainingLabel);
			stackLayout.Children.Add(selectedTotalLabel);
			stackLayout.Children.Add(pareaFilterButton);
			return stackLayout;
		}

		static object Translate(string key)
		{
			// The extension is given the key as its Text, and ProvideValue is called with no
			// service provider; its result is used as the label title.
			return new TranslateExtension { Text = key }.ProvideValue(null);
		}

		/// <summary>
		/// Returns the first match found, checking the entries of parentValues in array order; null
		/// entries fail both type tests and are skipped.
		/// </summary>
		object FindResource(string key)
		{
			if (parentValues != null)
			{
				foreach (var value in parentValues)
				{
					if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var elementResource))
						return elementResource;
					if (value is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryResource))
						return dictionaryResource;
				}
			}
			// If there is no current Application or the key is absent, the method returns null.
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appResource))
				return appResource;
			return null;
		}
	}
}

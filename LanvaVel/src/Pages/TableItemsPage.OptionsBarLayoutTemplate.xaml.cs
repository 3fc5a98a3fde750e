/*
 * Builds in code a control-template tree for the table items page: a three-row grid holding an
 * items view, a sums view and a flex bar of command buttons, with a busy indicator laid over the
 * top two rows. Every resource key is looked up through FindStaticResource, which searches
 * parentValues and then the application resources, and throws if the key is missing. Because of
 * this, parentValues must be set before LoadDataTemplate runs. Bindings on the grid and its
 * children resolve against the templated parent's BindingContext, which the grid copies.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace LanvaVel.Pages;

public partial class TableItemsPage : ContentPage
{
	private sealed partial class OptionsBarLayoutTemplate
	{
		/// <summary>
		/// Searched in array order, and the first VisualElement or Application whose Resources hold
		/// the key wins. It must be non-null before LoadDataTemplate runs, or the foreach in
		/// FindStaticResource throws.
		/// </summary>
		internal object[] parentValues;

		internal object LoadDataTemplate()
		{
			var grid = new Grid
			{
				RowSpacing = 1d,
				Padding = new Thickness(0d, 4d, 0d, 0d)
			};
			// Copies the templated parent's BindingContext so that relative paths such as
			// IsWorking and the command paths resolve against the page's context.
			grid.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
			// The whole grid's IsEnabled follows IsWorking, passed through the BoolInverter
			// resource converter.
			grid.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWorking", converter: (IValueConverter)FindStaticResource("BoolInverter")));
			// The single star row takes whatever the fixed rows leave, so its 80 weight has no
			// effect. In a 600-high grid it gets 600 - 4 padding - 2 spacing - 40 - 70 = 484.
			grid.RowDefinitions.Add(new RowDefinition(new GridLength(80d, GridUnitType.Star)));
			grid.RowDefinitions.Add(new RowDefinition(new GridLength(40d)));
			grid.RowDefinitions.Add(new RowDefinition(new GridLength(70d)));

			var itemsView = new ContentView();
			// Each ContentView shows a ControlTemplate fetched when the tree is built, so a
			// missing key fails the whole build.
			itemsView.SetValue(TemplatedView.ControlTemplateProperty, FindStaticResource("mainList"));
			Grid.SetRow(itemsView, 0);
			grid.Children.Add(itemsView);

			var sumsView = new ContentView();
			sumsView.SetValue(TemplatedView.ControlTemplateProperty, FindStaticResource("sumsTemplate"));
			Grid.SetRow(sumsView, 1);
			grid.Children.Add(sumsView);

			var optionsBar = new FlexLayout { Direction = FlexDirection.Row };
			Grid.SetRow(optionsBar, 2);

			// Added to the bar's Resources without a key, so it styles every Button in the bar.
			// Grow 1 shares leftover width equally among buttons that start at 55 wide.
			var optionButtonStyle = new Style(typeof(Button))
			{
				BasedOn = (Style)FindStaticResource("OptionButtonBtn")
			};
			optionButtonStyle.Setters.Add(new Setter { Property = FlexLayout.GrowProperty, Value = 1f });
			optionButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d, 1d) });
			optionButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 55d });
			optionsBar.Resources.Add(optionButtonStyle);

			// Buttons appear in the order they are added.
			optionsBar.Children.Add(CreateOptionButton("Back", "\uf053", "BackCommand"));

			optionsBar.Children.Add(CreateOptionButton("Eksoflisi", "\uf153", "EksoflisiCommand"));

			var receiptButton = CreateOptionButton("Receipt", "\uf543", "ReceiptCommand");
			BindAccess(receiptButton, "UserAccess.EKDOSH_APOD");
			optionsBar.Children.Add(receiptButton);

			var deleteButton = CreateOptionButton("Delete", "\uf1f8", "DeleteCommand");
			BindAccess(deleteButton, "UserAccess.DeleteItem");
			optionsBar.Children.Add(deleteButton);

			optionsBar.Children.Add(CreateOptionButton("TableOrderState_MoveItems", "\uf064", "MoveItemsCommand"));

			var discountButton = CreateOptionButton("TableOrderState_Discount", "\uf295", "EkptosiCommand");
			BindAccess(discountButton, "UserAccess.CUSTOM_EKPTOSEIS");
			optionsBar.Children.Add(discountButton);

			optionsBar.Children.Add(CreateOptionButton("TableOrderState_partialPayoff", "\uf042", "MerikiEksoflisiCommand"));

			optionsBar.Children.Add(CreateOptionButton("TableOrderState_DraftPrint", "\uf02f", "DraftPrintCommand"));

			var closeTableButton = CreateOptionButton("TableOrderState_CloseTable", "\uf00d", "CloseTableCommand");
			// Unlike BindAccess, this hides the button when the path is false instead of disabling
			// it.
			closeTableButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("UserAccess.CloseTRAP"));
			optionsBar.Children.Add(closeTableButton);

			var depaButton = CreateOptionButton("TableOrderState_DEPA", "\uf02f", "DEPACommand");
			depaButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasDepaOption"));
			optionsBar.Children.Add(depaButton);

			optionsBar.Children.Add(CreateOptionButton("TableOrderState_SplitItems", "\uf0db", "SplitItemsCommand"));

			optionsBar.Children.Add(CreateOptionButton("OrderMainButton", "\uf067", "NewOrderCommand"));

			grid.Children.Add(optionsBar);

			var busyIndicator = new ActivityIndicator
			{
				WidthRequest = 50d,
				HeightRequest = 50d,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			// Keeps the default row 0 and spans the items and sums rows, leaving the options bar
			// uncovered.
			Grid.SetRowSpan(busyIndicator, 2);
			// Uses the first resource under the light theme and the second under the dark theme.
			busyIndicator.SetAppTheme<object>(ActivityIndicator.ColorProperty, FindStaticResource("IndicatorColor"), FindStaticResource("DarkAccentColor"));
			busyIndicator.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWorking"));
			busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsWorking"));
			busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWorking"));
			grid.Children.Add(busyIndicator);

			return grid;
		}

		/// <summary>
		/// Creates an icon button whose text comes from a translation key and whose Command is
		/// bound to a path on the inherited BindingContext.
		/// </summary>
		private static Button CreateOptionButton(string textKey, string glyph, string commandPath)
		{
			var button = new Button();
			// ProvideValue gets no service provider, and its result is stored as a plain value
			// rather than a binding.
			button.SetValue(Button.TextProperty, new TranslateExtension { Text = textKey }.ProvideValue(null));
			button.ImageSource = new FontImageSource
			{
				Size = 19d,
				Color = Colors.Black,
				FontFamily = "FontAwesome",
				Glyph = glyph
			};
			button.SetBinding(Button.CommandProperty, new Binding(commandPath));
			return button;
		}

		/// <summary>
		/// Binds both IsEnabled and Opacity to the same access path, so state and look follow one
		/// value; the opacity goes through Bool2OpacityConverter with parameter "0.6".
		/// </summary>
		private void BindAccess(Button button, string accessPath)
		{
			button.SetBinding(VisualElement.IsEnabledProperty, new Binding(accessPath));
			button.SetBinding(VisualElement.OpacityProperty, new Binding(accessPath, converter: (IValueConverter)FindStaticResource("Bool2OpacityConverter"), converterParameter: "0.6"));
		}

		private object FindStaticResource(string key)
		{
			// Other parent types yield null resources and are skipped.
			foreach (object parent in parentValues)
			{
				ResourceDictionary resources = parent switch
				{
					VisualElement element => element.Resources,
					Application application => application.Resources,
					_ => null
				};
				if (resources != null && resources.TryGetValue(key, out object value))
				{
					return value;
				}
			}
			// This fallback applies only if no parent held the key.
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
			{
				return appValue;
			}
			// Throws instead of returning null, so a bad key fails at build time, not later at a
			// cast or binding.
			throw new KeyNotFoundException($"StaticResource not found for key {key}");
		}
	}
}

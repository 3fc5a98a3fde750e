/*
 * Builds the page's landscape layout in code as a grid of three columns and two rows. The item
 * list sits in the middle column with a sums strip below it, a column of option buttons runs down
 * each side, and a busy indicator covers every cell. The grid takes its BindingContext from the
 * templated parent, so every path binding below resolves against that context. Buttons are made by
 * one shared factory, and lookups by resource key check the page first and then the application.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace LanvaVel.Pages;

#nullable enable
public partial class TableItemsPage : global::Microsoft.Maui.Controls.ContentPage
{
	private Grid CreateTableItemsLayout()
	{
		var grid = new Grid
		{
			RowSpacing = 1,
			Padding = new Thickness(0, 2, 0, 2),
		};
		// The grid is disabled while IsWorking is true (through BoolInverter), which blocks every
		// button underneath during background work.
		grid.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsWorking", converter: (IValueConverter?)FindStaticResource("BoolInverter")));
		// TemplatedParent resolves only when this grid is shown through a ControlTemplate; the
		// children inherit this context.
		grid.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
		// With only one star row, the 80 weight simply gives this row all height left after the
		// fixed 41-unit sums row.
		grid.RowDefinitions.Add(new RowDefinition(new GridLength(80, GridUnitType.Star)));
		grid.RowDefinitions.Add(new RowDefinition(new GridLength(41)));
		// The two side columns are a fixed 57 units for the option buttons, and the middle column
		// takes the remaining width.
		grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(57)));
		grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
		grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(57)));

		var mainList = new TemplatedView { ControlTemplate = (ControlTemplate?)FindStaticResource("mainList") };
		Grid.SetRow(mainList, 0);
		Grid.SetColumn(mainList, 1);
		grid.Children.Add(mainList);

		var sums = new TemplatedView { ControlTemplate = (ControlTemplate?)FindStaticResource("sumsTemplate") };
		Grid.SetRow(sums, 1);
		Grid.SetColumn(sums, 1);
		grid.Children.Add(sums);

		// With no row or column set, this lands in column 0 and, through the row span, covers both
		// rows.
		var leftOptions = new FlexLayout { Direction = FlexDirection.Column };
		Grid.SetRowSpan(leftOptions, 2);
		// Adding a keyless Style to Resources makes it implicit, so every Button in this
		// FlexLayout picks it up.
		leftOptions.Resources.Add(CreateOptionButtonStyle());

		leftOptions.Children.Add(CreateOptionButton("Back", "\uF053", "BackCommand"));
		leftOptions.Children.Add(CreateOptionButton("Eksoflisi", "\uF153", "EksoflisiCommand"));

		var receiptButton = CreateOptionButton("Receipt", "\uF543", "ReceiptCommand");
		// Receipt and Delete stay visible without access but are disabled and dimmed.
		BindUserAccess(receiptButton, "UserAccess.EKDOSH_APOD");
		leftOptions.Children.Add(receiptButton);

		var deleteButton = CreateOptionButton("Delete", "\uF1F8", "DeleteCommand");
		BindUserAccess(deleteButton, "UserAccess.DeleteItem");
		leftOptions.Children.Add(deleteButton);

		leftOptions.Children.Add(CreateOptionButton("TableOrderState_MoveItems", "\uF064", "MoveItemsCommand"));
		leftOptions.Children.Add(CreateOptionButton("TableOrderState_Treat", "\uF0FC", "KerasmaCommand"));
		grid.Children.Add(leftOptions);

		var rightOptions = new FlexLayout { Direction = FlexDirection.Column };
		Grid.SetRow(rightOptions, 0);
		Grid.SetColumn(rightOptions, 2);
		Grid.SetRowSpan(rightOptions, 2);
		rightOptions.Resources.Add(CreateOptionButtonStyle());

		var discountButton = CreateOptionButton("TableOrderState_Discount", "\uF295", "EkptosiCommand");
		BindUserAccess(discountButton, "UserAccess.CUSTOM_EKPTOSEIS");
		rightOptions.Children.Add(discountButton);

		rightOptions.Children.Add(CreateOptionButton("TableOrderState_partialPayoff", "\uF042", "MerikiEksoflisiCommand"));
		rightOptions.Children.Add(CreateOptionButton("TableOrderState_DraftPrint", "\uF02F", "DraftPrintCommand"));

		var closeTableButton = CreateOptionButton("TableOrderState_CloseTable", "\uF00D", "CloseTableCommand");
		// Unlike the access-bound buttons, Close Table is hidden outright when the flag is false.
		closeTableButton.SetBinding(VisualElement.IsVisibleProperty, "UserAccess.CloseTRAP");
		rightOptions.Children.Add(closeTableButton);

		var depaButton = CreateOptionButton("TableOrderState_DEPA", "\uF02F", "DEPACommand");
		depaButton.SetBinding(VisualElement.IsVisibleProperty, "HasDepaOption");
		rightOptions.Children.Add(depaButton);

		var splitButton = CreateOptionButton("TableOrderState_SplitItems", "\uF0DB", "SplitItemsCommand");
		// Through the inverter, exactly one of the DEPA and Split buttons is visible at a time.
		splitButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasDepaOption", converter: (IValueConverter?)FindStaticResource("BoolInverter")));
		rightOptions.Children.Add(splitButton);

		rightOptions.Children.Add(CreateOptionButton("OrderMainButton", "\uF067", "NewOrderCommand"));
		grid.Children.Add(rightOptions);

		// Added last, so it draws above the lists and buttons it overlaps.
		var indicator = new ActivityIndicator
		{
			WidthRequest = 50,
			HeightRequest = 50,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
		};
		Grid.SetColumnSpan(indicator, 3);
		Grid.SetRowSpan(indicator, 2);
		indicator.SetAppTheme(ActivityIndicator.ColorProperty, FindStaticResource("IndicatorColor"), FindStaticResource("DarkAccentColor"));
		indicator.SetBinding(VisualElement.IsEnabledProperty, "IsWorking");
		indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsWorking");
		indicator.SetBinding(VisualElement.IsVisibleProperty, "IsWorking");
		grid.Children.Add(indicator);

		return grid;
	}

	private Style CreateOptionButtonStyle()
	{
		// If OptionButtonBtn is not found, BasedOn is null and only the setters below apply.
		var style = new Style(typeof(Button)) { BasedOn = (Style?)FindStaticResource("OptionButtonBtn") };
		// Grow 1 on every button splits the column height evenly: the six left buttons each get
		// about a sixth, less the 1-unit margins.
		style.Setters.Add(new Setter { Property = FlexLayout.GrowProperty, Value = 1f });
		style.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 1) });
		return style;
	}

	private static Button CreateOptionButton(string textKey, string glyph, string commandPath)
	{
		var button = new Button
		{
			ImageSource = new FontImageSource
			{
				Size = 19,
				Color = Colors.Black,
				FontFamily = "FontAwesome",
				Glyph = glyph,
			},
		};
		// The translated text is set once, not bound.
		button.SetValue(Button.TextProperty, Translate(textKey));
		button.SetBinding(Button.CommandProperty, commandPath);
		return button;
	}

	private void BindUserAccess(Button button, string accessPath)
	{
		// The same path drives both enabled state and opacity, with 0.6 passed as the converter
		// parameter.
		button.SetBinding(VisualElement.IsEnabledProperty, accessPath);
		button.SetBinding(VisualElement.OpacityProperty, new Binding(accessPath, converter: (IValueConverter?)FindStaticResource("Bool2OpacityConverter"), converterParameter: "0.6"));
	}

	private static object? Translate(string key) =>
		new TranslateExtension { Text = key }.ProvideValue(null!);

	private object? FindStaticResource(string key)
	{
		// Page resources take precedence over the application's resources for the same key.
		if (Resources.TryGetValue(key, out var value))
			return value;
		object? appValue = null;
		// Returns null when the key is in neither dictionary or when there is no current
		// Application; callers' casts then yield null.
		Application.Current?.Resources.TryGetValue(key, out appValue);
		return appValue;
	}
}

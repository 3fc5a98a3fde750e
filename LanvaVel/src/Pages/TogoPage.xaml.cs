/*
 * Builds the whole page in code rather than from XAML: a left command menu, a top strip of parked
 * orders that shows only when the bound model reports HasParkedOrders, and a three-column order
 * area bound to CurrentOrder. The resources added first (a Frame style with a red Selected state,
 * the row-height converter and the button templates) are reused by the controls built after them.
 * Both send bars share the total label and discount button factories, whose bindings start at
 * CurrentOrder, so those bars need the page model as their context.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using LanvaVel.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace LanvaVel.Pages;

public partial class TogoPage : ContentPage
{
	TogoPage _this;

	/// <summary>
	/// Every binding made in the builder resolves against whatever BindingContext the page is given
	/// later.
	/// </summary>
	public TogoPage()
	{
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		_this = this;
		NavigationPage.SetHasNavigationBar(this, false);

		var commonStates = new VisualStateGroup { Name = "CommonStates" };
		commonStates.States.Add(new VisualState { Name = "Normal" });
		var selectedState = new VisualState { Name = "Selected" };
		selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Red });
		commonStates.States.Add(selectedState);
		var stateGroups = new VisualStateGroupList();
		stateGroups.Add(commonStates);
		var frameStyle = new Style(typeof(Frame));
		frameStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = stateGroups });
		Resources.Add(frameStyle);

		var parkedTabsGridLengthCnv = new BooleanToGridLengthConverter
		{
			OnTrue = new GridLength(40),
			OnFalse = new GridLength(0)
		};
		Resources.Add("parkedTabsGridLengthCnv", parkedTabsGridLengthCnv);

		var parkedOrderButtonTemplate = new DataTemplate(CreateParkedOrderButton);
		Resources.Add("ParkedOrderButtonTemplate", parkedOrderButtonTemplate);
		Resources.Add("SendOrderSingleButton", new ControlTemplate(CreateSendOrderSingleButton));
		var sendOrderPaketoXeriButton = new ControlTemplate(CreateSendOrderPaketoXeriButton);
		Resources.Add("SendOrderPaketoXeriButton", sendOrderPaketoXeriButton);
		Resources.Add("LandscapeTemplate", new ControlTemplate());

		var rootGrid = new Grid();
		var parkedRow = new RowDefinition();
		parkedRow.SetBinding(RowDefinition.HeightProperty, new Binding("HasParkedOrders", converter: parkedTabsGridLengthCnv));
		rootGrid.RowDefinitions.Add(parkedRow);
		rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
		rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
		rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

		var parkedFrame = new Frame
		{
			Padding = new Thickness(0),
			BackgroundColor = Colors.Transparent,
			HasShadow = false
		};
		parkedFrame.SetBinding(VisualElement.IsVisibleProperty, "HasParkedOrders");
		Grid.SetColumn(parkedFrame, 1);

		var parkedOrders = new CollectionView
		{
			ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal),
			SelectionMode = SelectionMode.Single,
			ItemTemplate = parkedOrderButtonTemplate
		};
		parkedOrders.SetBinding(ItemsView.ItemsSourceProperty, "ParkedOrders");
		parkedOrders.SetBinding(SelectableItemsView.SelectedItemProperty, "CurrentOrder");
		parkedFrame.Content = parkedOrders;
		rootGrid.Children.Add(parkedFrame);

		var menuFrame = new Frame
		{
			Padding = new Thickness(0),
			HasShadow = true
		};
		Grid.SetColumn(menuFrame, 0);
		Grid.SetRow(menuFrame, 0);
		Grid.SetRowSpan(menuFrame, 2);

		var menu = new FlexLayout
		{
			Direction = FlexDirection.Column,
			VerticalOptions = LayoutOptions.Center,
			HeightRequest = 500
		};

		var menuButtonStyle = new Style(typeof(Button));
		menuButtonStyle.Setters.Add(new Setter { Property = FlexLayout.GrowProperty, Value = 1f });
		menuButtonStyle.Setters.Add(new Setter { Property = Button.ContentLayoutProperty, Value = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 0) });
		menuButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 9d });
		menuButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 6 });
		menuButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
		menuButtonStyle.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = 1d });
		menuButtonStyle.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Colors.Gray });
		menuButtonStyle.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(5) });
		menuButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 1) });
		menuButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Grey });
		menuButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 90d });
		menu.Resources.Add(menuButtonStyle);

		var backButton = new Button
		{
			Text = "\uF060",
			FontFamily = "FontAwesome",
			TextColor = Colors.White,
			FontSize = 25
		};
		backButton.SetBinding(Button.CommandProperty, "CurrentOrder.GoBack");
		Grid.SetRow(backButton, 0);
		menu.Children.Add(backButton);

		var parkButton = new Button
		{
			ImageSource = new FontImageSource { FontFamily = "FontAwesome", Size = 20, Glyph = "\uF540" },
			Text = "Park"
		};
		Grid.SetColumn(parkButton, 0);
		parkButton.SetBinding(Button.CommandProperty, "ParkCommand");
		menu.Children.Add(parkButton);

		var homeButton = new Button
		{
			ImageSource = new FontImageSource { FontFamily = "FontAwesome", Size = 20, Glyph = "\uF015" },
			Text = "Ομάδες"
		};
		homeButton.SetBinding(Button.CommandProperty, "HomeCommand");
		menu.Children.Add(homeButton);

		var closeButton = new Button
		{
			ImageSource = new FontImageSource { FontFamily = "FontAwesome", Size = 20, Glyph = "\uF00D" },
			Text = "Κλείσιμο"
		};
		closeButton.SetBinding(Button.CommandProperty, "CloseCommand");
		menu.Children.Add(closeButton);

		var sendButton = new Button
		{
			ImageSource = new FontImageSource { FontFamily = "FontAwesome", Size = 20, Glyph = "\uF1D8" },
			Text = "Αποστολή"
		};
		sendButton.SetBinding(Button.CommandProperty, "SendOrderCommand");
		menu.Children.Add(sendButton);

		menuFrame.Content = menu;
		rootGrid.Children.Add(menuFrame);

		var orderGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star))
		};
		Grid.SetColumn(orderGrid, 1);
		Grid.SetRow(orderGrid, 1);
		orderGrid.SetBinding(BindableObject.BindingContextProperty, "CurrentOrder");

		var orderMaster = new OrderMaster();
		Grid.SetColumn(orderMaster, 1);
		orderMaster.SetValue(OrderMaster.CanUserSwitchPLUProperty, false);
		orderMaster.SetValue(OrderMaster.ShowHeaderProperty, false);
		orderGrid.Children.Add(orderMaster);

		var orderReview = new OrderReview();
		Grid.SetColumn(orderReview, 0);
		orderReview.SetValue(OrderReview.ShowPLUKeyboardProperty, true);
		orderReview.SetValue(OrderReview.ItemsViewStyleProperty, OrderReview.ItemsViewStyles.Simple);
		orderReview.SetValue(OrderReview.FooterProperty, new ContentView { ControlTemplate = sendOrderPaketoXeriButton });
		orderGrid.Children.Add(orderReview);

		var orderDetails = new OrderDetails();
		Grid.SetColumn(orderDetails, 2);
		orderDetails.SetBinding(VisualElement.IsVisibleProperty, "IsItemsVisible");
		orderGrid.Children.Add(orderDetails);

		var extrasView = new ExtrasView();
		Grid.SetColumn(extrasView, 2);
		extrasView.SetBinding(VisualElement.IsVisibleProperty, "IsExtrasVisible");
		orderGrid.Children.Add(extrasView);

		rootGrid.Children.Add(orderGrid);
		Content = rootGrid;
	}

	/// <summary>
	/// Each parked-order item gets its view from a new OrderTemplate's loaded data template.
	/// </summary>
	private object CreateParkedOrderButton() => new OrderTemplate().LoadDataTemplate();

	/// <summary>
	/// The single send bar: discount, "1 X", send and the order's total, on the page's
	/// TogoPageModel (the template of TogoPage.xaml, which is not built).
	/// </summary>
	private object CreateSendOrderSingleButton()
	{
		var root = new Grid { ColumnSpacing = 0 };
		// TemplateBinding copies the BindingContext of the ContentView that applies this template,
		// so the total and discount bindings resolve against it.
		root.SetBinding(BindingContextProperty, new TemplateBinding("BindingContext"));
		var frame = new Frame { Padding = new Thickness(0), Margin = new Thickness(5), CornerRadius = 10 };
		// The first colour is used in the light theme and the second in the dark theme.
		frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#d9d9d9"), Color.FromArgb("#292929"));
		var grid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(new GridLength(40)),
				new ColumnDefinition(new GridLength(40)),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(70)))
		};
		var qntFrame = new Frame
		{
			CornerRadius = 10,
			Padding = new Thickness(1),
			BackgroundColor = Colors.Transparent,
			VerticalOptions = LayoutOptions.Center,
			Content = new Label { Text = "1 Χ", FontSize = 18, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center }
		};
		Grid.SetColumn(qntFrame, 1);
		grid.Children.Add(qntFrame);
		var sendLabel = new Label
		{
			VerticalOptions = LayoutOptions.Center,
			HorizontalTextAlignment = TextAlignment.Center,
			FormattedText = new FormattedString
			{
				Spans =
				{
					new Span { Text = "\uf1d8  ", FontSize = 18, FontFamily = "FontAwesome" },
					new Span { Text = "Αποστολή", FontSize = 20 }
				}
			}
		};
		Grid.SetColumn(sendLabel, 2);
		grid.Children.Add(sendLabel);
		// The total goes in the fixed 70-unit column. The discount button sets no column, so it
		// lands in column 0, the first 40-unit cell.
		grid.Children.Add(CreateOrderSumLabel(3));
		grid.Children.Add(CreateDiscountButton());
		frame.Content = grid;
		root.Children.Add(frame);
		return root;
	}

	/// <summary>
	/// The send bar under the order review: discount, send as packet, send on hand and the total.
	/// The review is bound to the current order, so the send commands are taken from the page's
	/// TogoPageModel.
	/// </summary>
	private object CreateSendOrderPaketoXeriButton()
	{
		var grid = new Grid
		{
			Margin = new Thickness(5),
			ColumnSpacing = 3,
			ColumnDefinitions = new ColumnDefinitionCollection(
				new ColumnDefinition(new GridLength(40)),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(70)))
		};
		// Searching up to the nearest ContentPage takes that page's context, not the order context
		// the bar inherits where it is placed.
		grid.SetBinding(BindingContextProperty, new Binding("BindingContext", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));
		grid.Children.Add(CreateDiscountButton());
		var packetButton = new Button { Text = "Πακέτο", FontSize = 16 };
		packetButton.SetBinding(Button.CommandProperty, "PacketCommand");
		Grid.SetColumn(packetButton, 1);
		grid.Children.Add(packetButton);
		var onHandButton = new Button { Text = "Χέρι", FontSize = 16 };
		onHandButton.SetBinding(Button.CommandProperty, "OnHandCommand");
		Grid.SetColumn(onHandButton, 2);
		grid.Children.Add(onHandButton);
		grid.Children.Add(CreateOrderSumLabel(3));
		return grid;
	}

	private static Label CreateOrderSumLabel(int column)
	{
		var sum = new Label { VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, FontSize = 20 };
		// The style is optional. Without a DarkLabelStyle resource the label keeps the font
		// settings above.
		if (Application.Current.Resources.TryGetValue("DarkLabelStyle", out var style))
			sum.Style = (Style)style;
		// The C format gives currency in the current culture; for example, 12.5 shows as 12,50 €
		// under a Greek culture.
		sum.SetBinding(Label.TextProperty, new Binding("CurrentOrder.OrderSum", stringFormat: "{0:C}"));
		Grid.SetColumn(sum, column);
		return sum;
	}

	private static Button CreateDiscountButton()
	{
		var discount = new Button
		{
			Text = "\uf295",
			FontFamily = "FontAwesome",
			FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
			HorizontalOptions = LayoutOptions.Start,
			Margin = new Thickness(-5, -2)
		};
		discount.SetBinding(Button.CommandProperty, "CurrentOrder.EkptosiCommand");
		return discount;
	}
}

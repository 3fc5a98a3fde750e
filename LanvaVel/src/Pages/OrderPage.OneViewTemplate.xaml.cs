/*
 * Builds the order page's single-view layout in code as a two-row grid. The category, item, review
 * and extras panels all share the first row, and each is shown or hidden by its own view-model
 * flag. A navigation bar sits in the 75-unit second row. Each panel takes the enclosing
 * ContentPage's BindingContext through an ancestor binding, while the grid takes its own context
 * from its templated parent. While IsWorking is true, a busy indicator covers both rows and the
 * grid is disabled.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Text.Json;
using LanvaVel.PageModels;
using Microsoft.Maui.Controls.Xaml;

namespace LanvaVel.Pages;

public partial class OrderPage : ContentPage
{
	private Grid BuildOrderLayout()
	{
		var layout = new Grid
		{
			RowSpacing = 0,
			RowDefinitions =
			{
				new RowDefinition { Height = GridLength.Star },
				new RowDefinition { Height = new GridLength(75) }
			}
		};
		// The grid is disabled while work is running. If "InverseBoolCnv" is in neither resource
		// dictionary, FindResource returns null, the cast yields null, and the binding passes
		// IsWorking through unconverted.
		layout.SetBinding(VisualElement.IsEnabledProperty, "IsWorking", converter: FindResource("InverseBoolCnv") as IValueConverter);
		// The grid's own bindings, such as IsWorking, resolve against the BindingContext of the
		// control hosting this layout as its template.
		layout.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));

		// Master, details, review and extras all occupy row 0, column 0 and overlap. Which one the
		// user sees depends only on the IsCategoriesVisible, IsItemsVisible, IsReviewVisible and
		// IsExtrasVisible flags.
		var master = new OrderMaster();
		Grid.SetColumn(master, 0);
		Grid.SetRow(master, 0);
		master.SetBinding(BindableObject.BindingContextProperty, CreatePageContextBinding());
		master.SetBinding(VisualElement.IsVisibleProperty, "IsCategoriesVisible");
		master.SetValue(OrderMaster.ShowHeaderProperty, true);
		layout.Children.Add(master);

		var details = new OrderDetails();
		Grid.SetColumn(details, 0);
		Grid.SetRow(details, 0);
		details.SetBinding(BindableObject.BindingContextProperty, CreatePageContextBinding());
		details.SetBinding(VisualElement.IsVisibleProperty, "IsItemsVisible");
		layout.Children.Add(details);

		var review = new OrderReview();
		Grid.SetColumn(review, 0);
		Grid.SetRow(review, 0);
		review.SetBinding(BindableObject.BindingContextProperty, CreatePageContextBinding());
		review.SetValue(OrderReview.ItemsViewStyleProperty, OrderReview.ItemsViewStyles.WithPiatoParea);
		review.SetBinding(VisualElement.IsVisibleProperty, "IsReviewVisible");

		var footer = new Grid
		{
			ColumnSpacing = 0,
			ColumnDefinitions =
			{
				new ColumnDefinition { Width = new GridLength(35) },
				new ColumnDefinition { Width = GridLength.Star }
			}
		};
		Grid.SetRow(footer, 2);

		var totals = new StackLayout
		{
			Orientation = StackOrientation.Vertical,
			Margin = new Thickness(5),
			VerticalOptions = LayoutOptions.CenterAndExpand,
			Spacing = 0
		};
		Grid.SetColumn(totals, 1);

		var captionSpan = new Span { FontSize = 20 };
		captionSpan.SetValue(Span.TextProperty, new TranslateExtension { Text = "OrderTotal" }.ProvideValue(null));
		var separatorSpan = new Span { Text = ": " };
		var sumSpan = new Span { FontAttributes = FontAttributes.Bold, FontSize = 20 };
		// The C format renders OrderSum as currency in the current culture. For example, 12.5
		// shows as "$12.50" under en-US.
		sumSpan.SetBinding(Span.TextProperty, "OrderSum", stringFormat: "{0:C}");

		var totalText = new FormattedString();
		totalText.Spans.Add(captionSpan);
		totalText.Spans.Add(separatorSpan);
		totalText.Spans.Add(sumSpan);
		totals.Children.Add(new Label { FormattedText = totalText });

		var discountLabel = new Label();
		discountLabel.SetBinding(Label.TextProperty, "DiscountPerig");
		discountLabel.SetBinding(VisualElement.IsVisibleProperty, "HasDiscount");
		totals.Children.Add(discountLabel);
		footer.Children.Add(totals);

		var discountButton = new Button
		{
			ImageSource = new FontImageSource { FontFamily = "FontAwesome", Size = 14, Glyph = "\uF295" },
			Padding = new Thickness(0),
			Margin = new Thickness(0)
		};
		Grid.SetColumn(discountButton, 0);
		discountButton.SetBinding(Button.CommandProperty, "EkptosiCommand");
		discountButton.SetBinding(VisualElement.IsEnabledProperty, "HasUserAccessForCustomDiscounts");
		footer.Children.Add(discountButton);

		// The footer is not added to the grid. It is handed to the review panel, so the totals and
		// discount button appear only as part of that panel.
		review.SetValue(OrderReview.FooterProperty, footer);
		layout.Children.Add(review);

		var extras = new TemplatedView();
		// The extras panel's look comes entirely from the "ExtrasWithLastItem" template. If that
		// key is missing, the template is null.
		extras.SetValue(TemplatedView.ControlTemplateProperty, FindResource("ExtrasWithLastItem"));
		extras.SetBinding(BindableObject.BindingContextProperty, CreatePageContextBinding());
		Grid.SetColumn(extras, 0);
		Grid.SetRow(extras, 0);
		extras.SetBinding(VisualElement.IsVisibleProperty, "IsExtrasVisible");
		layout.Children.Add(extras);

		var navBar = new TemplatedView();
		Grid.SetColumn(navBar, 0);
		Grid.SetRow(navBar, 1);
		navBar.SetBinding(BindableObject.BindingContextProperty, CreatePageContextBinding());
		navBar.SetValue(TemplatedView.ControlTemplateProperty, FindResource("HorizontalNavBarTemplate"));
		layout.Children.Add(navBar);

		// An alpha of 0 makes the background fully transparent, so only the spinner itself is
		// drawn.
		var indicator = new ActivityIndicator
		{
			BackgroundColor = new Color(0f, 0f, 0.8f, 0f),
			HeightRequest = 50,
			WidthRequest = 50,
			HorizontalOptions = LayoutOptions.CenterAndExpand,
			VerticalOptions = LayoutOptions.CenterAndExpand
		};
		// Spanning both rows centres the indicator over the whole layout rather than only the
		// content row.
		Grid.SetRowSpan(indicator, 2);
		// The first resource is used under the light theme and the second under the dark theme.
		indicator.SetAppTheme(ActivityIndicator.ColorProperty, FindResource("IndicatorColor"), FindResource("DarkAccentColor"));
		indicator.SetBinding(VisualElement.IsVisibleProperty, "IsWorking");
		indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsWorking");
		indicator.SetBinding(VisualElement.IsEnabledProperty, "IsWorking");
		layout.Children.Add(indicator);

		return layout;
	}

	/// <summary>
	/// Walks up the visual tree to the nearest ContentPage and binds to its BindingContext. This
	/// lets nested panels share the page's view model regardless of their own parent's context.
	/// </summary>
	private static Binding CreatePageContextBinding()
	{
		return new Binding("BindingContext", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage)));
	}

	/// <summary>
	/// Page resources take precedence over application resources with the same key. Null is
	/// returned when neither contains the key or when Application.Current is null.
	/// </summary>
	private object FindResource(string key)
	{
		if (Resources.TryGetValue(key, out var value))
			return value;

		return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
	}
}

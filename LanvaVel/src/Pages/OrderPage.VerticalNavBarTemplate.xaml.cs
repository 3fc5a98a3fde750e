/*
 * Builds, in code, the order page's vertical navigation bar as a single-column Grid of six equal
 * rows holding back, review, quantity, PAREA, PIATO and send buttons. Each button binds its text
 * and tap command to properties on the binding context, and most also get a LongTapBehavior bound
 * to a separate long-press command. The grid returns as an object, so the caller decides where the
 * template is hosted.
 */
using CommunityToolkit.Maui;
using LanvaVel.Behaviors;
using LanvaVel.Helpers;
using PrisaRix.Xaml.Controls;
using LanvaVel.ViewModels;


namespace LanvaVel.Pages;

public partial class OrderPage : ContentPage
{
    private object LoadVerticalNavBarTemplate()
    {
		var grid = new Grid();
		// TemplateBinding takes BindingContext from the templated parent, so every Binding path
		// below resolves against that parent's context rather than one set here.
		grid.SetBinding(BindableObject.BindingContextProperty, new TemplateBinding("BindingContext"));
		// Six Star rows split the available height evenly, one row per button in rows 0 to 5.
		grid.RowDefinitions = new RowDefinitionCollection(
			new RowDefinition(GridLength.Star),
			new RowDefinition(GridLength.Star),
			new RowDefinition(GridLength.Star),
			new RowDefinition(GridLength.Star),
			new RowDefinition(GridLength.Star),
			new RowDefinition(GridLength.Star));
		grid.RowSpacing = 3;

		// This style has no key, so it applies as the implicit style for IconTextButton elements
		// under this grid, with theme-dependent background, text and icon colors.
		var iconButtonStyle = new Style(typeof(IconTextButton));
		iconButtonStyle.Setters.Add(new Setter
		{
			Property = VisualElement.BackgroundColorProperty,
			Value = new AppThemeColor { Light = Color.FromArgb("#d9d9d9"), Dark = Color.FromArgb("#292929"), Default = Color.FromArgb("#d9d9d9") }.GetBinding()
		});
		iconButtonStyle.Setters.Add(new Setter
		{
			Property = Button.TextColorProperty,
			Value = new AppThemeColor { Light = Color.FromArgb("#333"), Dark = Color.FromArgb("#d9d9d9"), Default = Color.FromArgb("#333") }.GetBinding()
		});
		iconButtonStyle.Setters.Add(new Setter
		{
			Property = IconTextButton.IconColorProperty,
			Value = new AppThemeColor { Light = Color.FromArgb("#333"), Dark = Color.FromArgb("#d9d9d9"), Default = Color.FromArgb("#333") }.GetBinding()
		});
		grid.Resources.Add(iconButtonStyle);

		#region INICIAR BOTONES
		var backButton = new Button
		{
			Text = "\uF053",
			FontFamily = "FontAwesome",
			FontSize = 18
		};
		Grid.SetColumn(backButton, 0);
		Grid.SetRow(backButton, 0);
		// A short tap runs GoBack, while the long tap added below runs PopPageCommand, giving the
		// same button two actions.
		backButton.SetBinding(Button.CommandProperty, new Binding("GoBack"));
		// Sets #333 text in the light theme and #d9d9d9 in the dark theme.
		backButton.SetAppThemeColor(Button.TextColorProperty, Color.FromArgb("#333"), Color.FromArgb("#d9d9d9"));
		var backLongTap = new LongTapBehavior();
		backLongTap.SetBinding(LongTapBehavior.CommandProperty, new Binding("PopPageCommand"));
		backButton.Behaviors.Add(backLongTap);
		grid.Children.Add(backButton);

		var reviewButton = new Button
		{
			Text = "\uF0CA",
			FontFamily = "FontAwesome"
		};
		Grid.SetColumn(reviewButton, 0);
		Grid.SetRow(reviewButton, 1);
		reviewButton.SetBinding(Button.CommandProperty, new Binding("ShowReviewCommand"));
		grid.Children.Add(reviewButton);

		var quantityButton = new Button();
		Grid.SetColumn(quantityButton, 0);
		Grid.SetRow(quantityButton, 2);
		// The format string prefixes the quantity, so a CurrentQnt of 3 shows as "X 3".
		quantityButton.SetBinding(Button.TextProperty, new Binding("CurrentQnt", stringFormat: "X {0}"));
		quantityButton.SetBinding(Button.CommandProperty, new Binding("QntItemCommand"));
		// The page's own resources are searched first, and application resources only if the page
		// lacks the key; if neither has MaterialGreen, the background keeps its default.
		if (Resources.TryGetValue("MaterialGreen", out var materialGreen) || Application.Current.Resources.TryGetValue("MaterialGreen", out materialGreen))
			quantityButton.SetValue(VisualElement.BackgroundColorProperty, materialGreen);
		quantityButton.FontAttributes = FontAttributes.Bold;
		quantityButton.FontSize = 16;
		// Channels of 0.2 come to about 51 of 255, i.e. #333, and the color stays the same in both
		// themes.
		quantityButton.TextColor = new Color(0.2f, 0.2f, 0.2f, 1f);
		var quantityLongTap = new LongTapBehavior();
		quantityLongTap.SetBinding(LongTapBehavior.CommandProperty, new Binding("LongPressQnt"));
		quantityButton.Behaviors.Add(quantityLongTap);
		grid.Children.Add(quantityButton);

		var pareaButton = new Button
		{
			ImageSource = new FontImageSource { FontFamily = "FontAwesome", Size = 15, Glyph = "\uF0C0" }
		};
		Grid.SetColumn(pareaButton, 0);
		Grid.SetRow(pareaButton, 3);
		pareaButton.SetBinding(Button.TextProperty, new Binding("CurrentPAREA"));
		pareaButton.SetBinding(Button.CommandProperty, new Binding("PareaItemCommand"));
		var pareaLongTap = new LongTapBehavior();
		pareaLongTap.SetBinding(LongTapBehavior.CommandProperty, new Binding("LongPressParea"));
		pareaButton.Behaviors.Add(pareaLongTap);
		grid.Children.Add(pareaButton);

		var piatoButton = new Button
		{
			ImageSource = new FontImageSource { FontFamily = "FontAwesome", Size = 15, Glyph = "\uF140" }
		};
		Grid.SetColumn(piatoButton, 0);
		Grid.SetRow(piatoButton, 4);
		piatoButton.SetBinding(Button.TextProperty, new Binding("CurrentPIATO"));
		piatoButton.SetBinding(Button.CommandProperty, new Binding("PiatoItemCommand"));
		var piatoLongTap = new LongTapBehavior();
		piatoLongTap.SetBinding(LongTapBehavior.CommandProperty, new Binding("LongPressPiato"));
		piatoButton.Behaviors.Add(piatoLongTap);
		grid.Children.Add(piatoButton);

		// The paper-plane glyph sits above the text with 1 unit of spacing, which suits the small
		// font size set below.
		var sendButton = new Button
		{
			ImageSource = new FontImageSource { FontFamily = "FontAwesome", Size = 15, Glyph = "\uF1D8" },
			ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 1)
		};
		Grid.SetColumn(sendButton, 0);
		Grid.SetRow(sendButton, 5);
		// The text comes from the value TranslateExtension provides for the key SendOrder, set
		// once here rather than through a binding.
		sendButton.SetValue(Button.TextProperty, new TranslateExtension { Text = "SendOrder" }.ProvideValue(null));
		sendButton.SetBinding(Button.CommandProperty, new Binding("SendOrderCommand"));
		sendButton.FontSize = 9;
		grid.Children.Add(sendButton);
		#endregion

		return grid;
	}
}

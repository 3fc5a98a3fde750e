/*
 * Builds the data template for one extra category: a shadowless frame holding a centered
 * description label. Each item shows its Descr text and, when tapped, sends its Id to
 * ExtraCategCommand on the ancestor whose binding context is an ExtrasPageModel. A Selected visual
 * state recolors the frame border and label with the app's AccentColor.
 */
using LanvaVel.PageModels;
using LanvaVel.ViewModels;
using Microsoft.Maui.Controls.Internals;

namespace LanvaVel.Pages;

public partial class ExtrasView : ContentView
{
	private static DataTemplate CreateCategoryTemplate()
	{
		return new DataTemplate(() =>
		{
			var frame = new Frame();
			// Giving the frame its own name scope lets the Selected state's setters find the label
			// by TargetName "descriptionLabel"; without the registration those setters have no
			// target.
			var scope = new NameScope();
			NameScope.SetNameScope(frame, scope);

			var descriptionLabel = new Label();
			((INameScope)scope).RegisterName("descriptionLabel", descriptionLabel);
			if (descriptionLabel.StyleId == null)
				descriptionLabel.StyleId = "descriptionLabel";

			frame.Padding = new Thickness(2);
			frame.HasShadow = false;
			frame.WidthRequest = 100;
			frame.HeightRequest = 40;
			frame.BackgroundColor = Colors.Transparent;

			// If AccentColor is not in the application resources, accentColor stays null and the
			// Selected setters apply null.
			Application.Current.Resources.TryGetValue("AccentColor", out var accentColor);

			var commonStates = new VisualStateGroup { Name = "CommonStates" };
			commonStates.States.Add(new VisualState { Name = "Normal" });

			var selected = new VisualState { Name = "Selected" };
			selected.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Transparent });
			selected.Setters.Add(new Setter { Property = Microsoft.Maui.Controls.Frame.BorderColorProperty, Value = accentColor });
			selected.Setters.Add(new Setter { TargetName = "descriptionLabel", Property = Label.TextColorProperty, Value = accentColor });
			selected.Setters.Add(new Setter { TargetName = "descriptionLabel", Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
			commonStates.States.Add(selected);

			VisualStateManager.GetVisualStateGroups(frame).Add(commonStates);

			var tap = new TapGestureRecognizer();
			// The command lives on the page model rather than on the item, so the binding searches
			// up the tree for an ExtrasPageModel binding context.
			tap.SetBinding(TapGestureRecognizer.CommandProperty,
				new Binding("ExtraCategCommand",
					source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ExtrasPageModel))));
			tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(ExtraCategoryVM.Id));
			frame.GestureRecognizers.Add(tap);

			descriptionLabel.SetBinding(Label.TextProperty, nameof(ExtraCategoryVM.Descr));
			descriptionLabel.FontSize = 12;
			descriptionLabel.VerticalTextAlignment = TextAlignment.Center;
			descriptionLabel.HorizontalTextAlignment = TextAlignment.Center;
			descriptionLabel.Padding = new Thickness(3);

			frame.Content = descriptionLabel;
			return frame;
		});
	}
}

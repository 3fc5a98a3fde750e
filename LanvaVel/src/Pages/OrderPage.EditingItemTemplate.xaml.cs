/*
 * Builds in code the view for the order item being edited. It is a two-row grid: a header shows
 * the quantity, the description, an optional price and a remove button, and an extras view sits
 * below. The root takes its BindingContext from the templated parent, so every child binding path
 * (EditingItem.*, RemoveEditingItemCommand, Extras and the visibility flags) resolves against that
 * object. Colors come from LookupResource.
 */
#nullable disable
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace LanvaVel.Pages;

public partial class OrderPage : ContentPage
{
	/// <summary>
	/// Each call creates a new element tree and name scope, so every use of the template gets its
	/// own controls.
	/// </summary>
	object LoadEditingItemTemplate()
	{
		Grid root = new Grid();
		NameScope nameScope = new NameScope();
		// Attaching the scope to the root lets the quantity label be found by the name
		// "editItemQnt" within this tree.
		NameScope.SetNameScope(root, nameScope);
		// Row 0 is the fixed 40-unit header and row 1 gives the extras view all remaining height.
		root.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollection(new RowDefinition(new GridLength(40)), new RowDefinition(GridLength.Star)));
		root.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));

		Grid header = new Grid();
		Grid.SetRow(header, 0);
		header.ColumnSpacing = 0;
		header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
		header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
		// The quantity is sized to its content, the description fills the middle, and the remove
		// button gets a fixed 30 units.
		header.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(30)));

		Label quantityLabel = new Label();
		((INameScope)nameScope).RegisterName("editItemQnt", quantityLabel);
		// The registered name becomes the StyleId only if no StyleId was already set.
		if (quantityLabel.StyleId == null)
		{
			quantityLabel.StyleId = "editItemQnt";
		}
		quantityLabel.FontSize = 13;
		quantityLabel.HorizontalTextAlignment = TextAlignment.Center;
		quantityLabel.VerticalTextAlignment = TextAlignment.Center;
		quantityLabel.Margin = new Thickness(2, 0, 2, 0);

		FormattedString quantityText = new FormattedString();
		Span quantitySpan = new Span();
		// The bound quantity and the red "X" are joined in one label, so a Qnt of 3 shows as "3X".
		quantitySpan.SetBinding(Span.TextProperty, "EditingItem.Qnt");
		quantitySpan.CharacterSpacing = 2;
		quantitySpan.FontSize = 15;
		quantitySpan.FontAttributes = FontAttributes.Bold;
		quantityText.Spans.Add(quantitySpan);

		Span timesSpan = new Span();
		timesSpan.Text = "X";
		timesSpan.FontAttributes = FontAttributes.Bold;
		timesSpan.SetValue(Span.TextColorProperty, LookupResource("MaterialRed"));
		timesSpan.CharacterSpacing = 2;
		quantityText.Spans.Add(timesSpan);

		quantityLabel.FormattedText = quantityText;
		header.Children.Add(quantityLabel);

		Grid descriptionGrid = new Grid();
		Grid.SetColumn(descriptionGrid, 1);
		// The price column is sized to its content, so the description yields the space when a
		// long description and the price compete.
		descriptionGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)));

		Label descriptionLabel = new Label();
		descriptionLabel.SetBinding(Label.TextProperty, "EditingItem.Description");
		descriptionLabel.FontSize = 14;
		descriptionLabel.VerticalTextAlignment = TextAlignment.Center;
		descriptionGrid.Children.Add(descriptionLabel);

		Label priceLabel = new Label();
		Grid.SetColumn(priceLabel, 1);
		// "C2" formats as currency with two decimals in the current culture, so 12.5 shows as
		// "$12.50" under en-US.
		priceLabel.SetBinding(Label.TextProperty, new Binding("EditingItem.VirtualPrice", stringFormat: "{0:C2}"));
		priceLabel.FontAttributes = FontAttributes.Bold;
		priceLabel.FontSize = 14;
		priceLabel.VerticalTextAlignment = TextAlignment.Center;
		priceLabel.SetBinding(VisualElement.IsVisibleProperty, "IsProductPriceVisible");
		descriptionGrid.Children.Add(priceLabel);

		header.Children.Add(descriptionGrid);

		Button removeButton = new Button();
		removeButton.Text = "\uF2ED";
		removeButton.FontFamily = "FontAwesome";
		removeButton.Padding = new Thickness(0);
		removeButton.SetValue(Button.TextColorProperty, LookupResource("MaterialRed"));
		removeButton.BackgroundColor = Colors.Transparent;
		removeButton.FontSize = 16;
		removeButton.SetBinding(Button.CommandProperty, "RemoveEditingItemCommand");
		Grid.SetColumn(removeButton, 2);
		removeButton.SetBinding(VisualElement.IsVisibleProperty, "VisibleRemovedButton");
		header.Children.Add(removeButton);

		root.Children.Add(header);

		ExtrasView extrasView = new ExtrasView();
		Grid.SetRow(extrasView, 1);
		// The extras view binds to the Extras property of the root's context, not to the whole
		// context.
		extrasView.SetBinding(BindableObject.BindingContextProperty, "Extras");
		root.Children.Add(extrasView);

		return root;
	}

	object LookupResource(string key)
	{
		// Page resources win over application resources for the same key, and a key found in
		// neither gives null.
		if (Resources != null && Resources.TryGetValue(key, out object value))
		{
			return value;
		}
		if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
		{
			return value;
		}
		return null;
	}
}

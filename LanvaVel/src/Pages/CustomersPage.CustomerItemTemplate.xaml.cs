/*
 * Builds the row template for a customer list in code: each item is a padded two-column grid with
 * the name and phone on the first row, the address and "afm" value on the second, and a one-unit
 * separator line across the bottom. Bindings use each item's BindingContext, and the constructor
 * only loads the page's XAML.
 */
namespace LanvaVel.Pages;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CustomersPage : ContentPage
{
    public CustomersPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each access creates a new DataTemplate, which calls CreateCustomerItem for every item it
    /// inflates, so no views are shared between rows.
    /// </summary>
    private static DataTemplate CustomerItemTemplate => new DataTemplate(CreateCustomerItem);

    private static Grid CreateCustomerItem()
    {
        // The two Auto rows fit their text and the fixed third row holds the separator. The
        // columns split 7:3, so 290 units of width give 203 and 87.
        var grid = new Grid
        {
            Padding = new Thickness(5),
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(1)),
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(7, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(3, GridUnitType.Star)),
            },
        };

        var nameLabel = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            HorizontalTextAlignment = TextAlignment.Start,
        };
        // Binding paths must match the item's property names exactly, including case. A mismatch
        // leaves the label empty without an error.
        nameLabel.SetBinding(Label.TextProperty, "FullName");
        // Grid.Add takes the column before the row.
        grid.Add(nameLabel, 0, 0);

        var phoneLabel = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            HorizontalTextAlignment = TextAlignment.End,
        };
        phoneLabel.SetBinding(Label.TextProperty, "phone1");
        grid.Add(phoneLabel, 1, 0);

        var addressLabel = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            HorizontalTextAlignment = TextAlignment.Start,
        };
        addressLabel.SetBinding(Label.TextProperty, "address");
        grid.Add(addressLabel, 0, 1);

        var taxNumberLabel = new Label
        {
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
            HorizontalTextAlignment = TextAlignment.End,
        };
        taxNumberLabel.SetBinding(Label.TextProperty, "afm");
        grid.Add(taxNumberLabel, 1, 1);

        var separator = new BoxView
        {
            HeightRequest = 1,
            VerticalOptions = LayoutOptions.End,
        };
        // The first color applies in the light theme and the second in the dark theme.
        separator.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#d9d9d9"), Color.FromArgb("#292929"));
        grid.Add(separator, 0, 2);
        // The column span makes the separator cover both columns.
        Grid.SetColumnSpan(separator, 2);

        return grid;
    }
}

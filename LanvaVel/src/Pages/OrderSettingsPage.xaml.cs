/*
 * A .NET MAUI page whose constructor only loads its XAML-declared layout.
 */
namespace LanvaVel.Pages;

public partial class OrderSettingsPage : ContentPage
{
    public OrderSettingsPage()
    {
        InitializeComponent();
    }
}

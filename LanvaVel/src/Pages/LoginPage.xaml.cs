/*
 * Backs a MAUI content page whose constructor only builds its XAML-declared layout.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Views;
using LanvaVel.Converters;
using LanvaVel.CustomControls;
using LanvaVel.PageModels;

namespace LanvaVel.Pages;

public partial class LoginPage : ContentPage
{
    public LoginPage()
    {
        // Without this call the page's XAML-declared controls are never created.
        InitializeComponent();
    }
}

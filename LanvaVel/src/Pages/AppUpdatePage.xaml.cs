/*
 * Code-behind for a MAUI content page whose constructor only builds the layout declared in XAML.
 */
namespace LanvaVel.Pages;

using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Layouts;
using LanvaVel.Converters;
using LanvaVel.Models;
using LanvaVel.PageModels;

public partial class AppUpdatePage : ContentPage
{
    public AppUpdatePage()
    {
        // Must run first, because elements named in the XAML stay unset until it does.
        InitializeComponent();
    }
}

/*
 * Constructs the page by loading the controls declared in its XAML markup.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using LanvaVel.PageModels;

namespace LanvaVel.Pages;

public partial class OrderPage : ContentPage
{
    public OrderPage()
    {
        InitializeComponent();
    }
}

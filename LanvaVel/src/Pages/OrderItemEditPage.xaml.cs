/*
 * Code-behind for a MAUI page whose constructor only loads its XAML layout.
 */
using Microsoft.Maui.Controls;

namespace LanvaVel.Pages;

public partial class OrderItemEditPage : ContentPage
{
    public OrderItemEditPage()
    {
        InitializeComponent();
    }
}

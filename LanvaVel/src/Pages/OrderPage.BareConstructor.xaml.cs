/*
 * Gives OrderPage a parameterless constructor that only builds the page from its XAML.
 */
using LanvaVel.Helpers;
using LanvaVel.PageModels;
using LanvaVel.Pages.ViewHelpers;
using PrisaRix.Hardware.Common;

namespace LanvaVel.Pages;

public partial class OrderPage : ContentPage {
    public OrderPage() {
        // Named XAML elements stay null until this runs.
        InitializeComponent();
    }
}

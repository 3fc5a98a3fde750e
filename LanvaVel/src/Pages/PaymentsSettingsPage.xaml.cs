/*
 * Code-behind for a page whose constructor builds its XAML-declared interface.
 */
using LanvaVel.PageModels;

namespace LanvaVel.Pages;

public partial class PaymentsSettingsPage : ContentPage
{
    public PaymentsSettingsPage()
    {
        // Controls named in the XAML exist only after this call.
        InitializeComponent();
    }
    
}

/*
 * Code-behind for a XAML page; its constructor only builds the page's markup.
 */
using LanvaVel.PageModels;

namespace LanvaVel.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CheckInPage : ContentPage
{
    public CheckInPage()
    {
        // Named XAML elements stay null until this call creates them.
        InitializeComponent();
    }
}

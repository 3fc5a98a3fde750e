/*
 * Backs a XAML content page whose constructor only loads the page's markup.
 */
namespace LanvaVel.Pages;

public partial class NetworkTestPage : ContentPage
{
	public NetworkTestPage()
	{
		InitializeComponent();
	}
    
}

/*
 * Kiosk cart page; InitializeComponent builds everything from its XAML.
 */
namespace LanvaVel.Pages.Kiosk;

public partial class KioskCartPage : ContentPage
{
	public KioskCartPage()
	{
		InitializeComponent();
	}
}

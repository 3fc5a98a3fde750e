/*
 * Kiosk order page; InitializeComponent builds everything from its XAML.
 */
namespace LanvaVel.Pages.Kiosk;

public partial class KioskOrderPage : ContentPage
{
	public KioskOrderPage()
	{
		InitializeComponent();
	}
}

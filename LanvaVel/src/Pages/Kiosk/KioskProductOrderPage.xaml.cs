/*
 * Kiosk product order page; InitializeComponent builds all from its XAML.
 */
namespace LanvaVel.Pages.Kiosk;

public partial class KioskProductOrderPage : ContentPage
{
	public KioskProductOrderPage()
	{
		InitializeComponent();
	}
}

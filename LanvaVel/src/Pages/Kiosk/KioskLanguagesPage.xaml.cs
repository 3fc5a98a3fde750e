/*
 * Code-behind for a MAUI content page; its constructor only builds the XAML-declared layout.
 */
using Microsoft.Maui.Controls;

namespace LanvaVel.Pages.Kiosk;

public partial class KioskLanguagesPage : ContentPage
{
	public KioskLanguagesPage()
	{
		InitializeComponent();
	}
}

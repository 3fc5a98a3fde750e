/*
 * Tabbed settings page built from its XAML, with the navigation bar shown.
 */
using Microsoft.Maui.Controls;
using LanvaVel.Converters;

namespace LanvaVel.Pages

{

	public partial class SettingsPage : TabbedPage

	{

		public SettingsPage()

		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, true);
		}

		

		protected override bool OnBackButtonPressed()

		{
			// False lets the default back navigation proceed.
			return false;
		}

	}

}

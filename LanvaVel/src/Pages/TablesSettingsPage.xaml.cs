/*
 * A content page whose constructor builds the layout declared in its XAML markup.
 */
namespace LanvaVel.Pages;

public partial class TablesSettingsPage : ContentPage
{
	public TablesSettingsPage ()
	{
		InitializeComponent();
	}
}

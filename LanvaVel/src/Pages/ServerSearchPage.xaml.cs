/*
 * Code-behind for a XAML page that only loads its markup.
 */
namespace LanvaVel.Pages;

public partial class ServerSearchPage : ContentPage
{
	public ServerSearchPage()
	{
		// Named XAML elements stay null until this call runs.
		InitializeComponent();
	}
}

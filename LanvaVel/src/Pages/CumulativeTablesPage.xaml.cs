/*
 * Content page whose constructor only builds the user interface declared in its XAML markup.
 */
namespace LanvaVel.Pages;

public partial class CumulativeTablesPage : ContentPage
{
    public CumulativeTablesPage()
	{
		InitializeComponent();
    }
}

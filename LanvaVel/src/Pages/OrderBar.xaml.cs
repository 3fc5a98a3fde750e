/*
 * Code-behind for the OrderBar view that only loads its XAML layout.
 */
namespace LanvaVel.Pages;

public partial class OrderBar : ContentView
{
	public OrderBar()
	{
		InitializeComponent();
	}
}

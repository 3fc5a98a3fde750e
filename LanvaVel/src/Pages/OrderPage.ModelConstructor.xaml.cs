/*
 * Creates the order page with a given page model as its binding source.
 */
using LanvaVel.PageModels;
namespace LanvaVel.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class OrderPage : ContentPage
{
	/// <summary>
	/// Runs the parameterless constructor first, then sets the binding context.
	/// </summary>
	public OrderPage(OrderPageModel pagemodel) : this()
	{
		BindingContext = pagemodel;
	}
}

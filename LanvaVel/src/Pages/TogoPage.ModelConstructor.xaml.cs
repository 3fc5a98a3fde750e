/*
 * Creates the page from its XAML markup and makes the given page model its binding context.
 */
using LanvaVel.PageModels;
using Microsoft.Maui.Layouts;
using FenteTia;
using PrisaRix.Hardware.Printer;

namespace LanvaVel.Pages;

public partial class TogoPage : ContentPage
{
	public TogoPage(TogoPageModel pageModel)
	{
		InitializeComponent();
		BindingContext = pageModel;
	}
}

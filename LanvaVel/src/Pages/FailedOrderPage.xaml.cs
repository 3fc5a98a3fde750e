/*
 * A content page whose code only loads the layout declared in its XAML, with no logic of its own.
 */
namespace LanvaVel.Pages;

using System.CodeDom.Compiler;
using System.Linq.Expressions;
using global::System.Runtime.CompilerServices;
using global::System.Windows.Input;
using global::Microsoft.Maui.Controls;
using global::Microsoft.Maui.Controls.Shapes;
using global::Microsoft.Maui.Controls.Xaml;
using global::Microsoft.Maui.Graphics;
using global::CommunityToolkit.Maui;
using global::CommunityToolkit.Maui.Behaviors;
using global::CommunityToolkit.Maui.Converters;
using global::System.Collections.ObjectModel;

public partial class FailedOrderPage : ContentPage
{
	public FailedOrderPage()
	{
		// Builds the controls declared in the page's XAML; without this call the page shows
		// nothing and named elements stay null.
		this.InitializeComponent();
	}
}

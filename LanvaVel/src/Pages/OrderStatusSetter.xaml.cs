/*
 * Copies the page model's KeyboardValue into the numKeyboard control whenever the model raises a
 * change for it, listening only while the model is the binding context and the page is shown.
 */
using LanvaVel.PageModels;

namespace LanvaVel.Pages;

public partial class OrderStatusSetterPage : ContentPage
{
	OrderStatusSetterPageModel vm;
	public OrderStatusSetterPage()
	{
		InitializeComponent();
	}
	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		// Unhooking the previous model first stops a replaced model from still writing into this
		// page's keyboard.
		if (vm != null)
		{
			vm.PropertyChanged -= OrderStatusSetterPage_PropertyChanged;
		}
		vm = BindingContext as OrderStatusSetterPageModel;
		if (vm != null)
		{
			vm.PropertyChanged += OrderStatusSetterPage_PropertyChanged;
		}
	}
	private void OrderStatusSetterPage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if ( e.PropertyName == nameof(OrderStatusSetterPageModel.KeyboardValue))
        {
            numKeyboard.Value = vm.KeyboardValue;
        }
    }
	protected override void OnAppearing()
	{
		base.OnAppearing();
		if (vm != null)
		{
			vm.PropertyChanged -= OrderStatusSetterPage_PropertyChanged;
			// Removing before adding leaves a single subscription even though the binding-context
			// change has usually subscribed already.
			vm.PropertyChanged += OrderStatusSetterPage_PropertyChanged;
		}
	}
	protected override void OnDisappearing()	
	{
		base.OnDisappearing();
		if (vm != null)
		{
			// Unsubscribing stops updates while the page is hidden; OnAppearing restores them.
			vm.PropertyChanged -= OrderStatusSetterPage_PropertyChanged;
		}
	}
}

/*
 * Shows a wait popup bound to a page model that also holds a reference back to the popup.
 */
using CommunityToolkit.Maui.Views;
using LanvaVel.PageModels;

namespace LanvaVel.Views;

public partial class PosPaymentWaitPopup : Popup
{
	public PosPaymentWaitPopup(PosPaymentWaitPopupPageModel vm)
	{
		InitializeComponent();
		vm.popup = this;
		this.BindingContext = vm;
		// Keeps an outside tap from closing the popup while it waits.
		CanBeDismissedByTappingOutsideOfPopup = false;
	}
}

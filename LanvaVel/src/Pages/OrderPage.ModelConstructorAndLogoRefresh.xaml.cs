using LanvaVel.PageModels;

namespace LanvaVel.Pages;

public partial class OrderPage : ContentPage
{
    public OrderPage(OrderPageModel model)
	{
        // Context is set before InitializeComponent, so XAML bindings resolve against the model
        // when built.
        BindingContext = model;
		InitializeComponent();
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Fire event, so page model will refresh its states
        this.iv_kalypsoLogo.Invalidate();
    }
}

/*
 * Whenever an Entry on the page gains focus, records that Entry's ClassId as the FocusedElement of
 * the page's CheckoutUserPageModel binding context.
 */
namespace LanvaVel.Pages;

public partial class CheckoutUserPage : ContentPage
{
    public CheckoutUserPage()
    {
        InitializeComponent();
    }

    private async void Entry_Focused(object sender, FocusEventArgs e)
    {
        if (sender is not Entry entry)
        {
            return;
        }

        // If the binding context is unset or of another type, the focus change is ignored.
        if (BindingContext is not PageModels.CheckoutUserPageModel viewModel)
        {
            return;
        }

        viewModel.FocusedElement = entry.ClassId;
    }
}

/*
 * Routes the hardware back button through the bound page model's go-back command instead of the
 * default navigation.
 */
using LanvaVel.PageModels;

namespace LanvaVel.Pages;

public partial class CloseDayPage : ContentPage
{
    public CloseDayPage()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        // A null or differently typed binding context fails this check and leaves back handling to
        // the system.
        if (BindingContext is CloseDayPageModel model)
        {
            model.GoBackCommand.Execute(null);
            return true; // Prevent default action
        }

        return false; // Allow default action
    }
}

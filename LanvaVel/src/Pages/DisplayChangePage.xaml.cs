using LanvaVel.PageModels;

namespace LanvaVel.Pages;

public partial class DisplayChangePage : ContentPage
{
    public DisplayChangePage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Hardware back runs the same OKCommand as the OK button, so the page that opened it goes on.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (BindingContext is DisplayChangePageModel model)
        {
            model.OKCommand.Execute(null);
            return true;
        }

        return false;
    }
}

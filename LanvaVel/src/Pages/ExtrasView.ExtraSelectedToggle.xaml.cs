/*
 * Toggles an extra on tap, removing an already selected item through the page model and adding any
 * other.
 */
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LanvaVel.CustomControls;
using LanvaVel.PageModels;
using LanvaVel.ViewModels;

namespace LanvaVel.Pages;

public partial class ExtrasView : ContentView
{
    /// <summary>
    /// The toolkit generates an ExtraSelectedCommand property from this method.
    /// </summary>
    [RelayCommand]
    private void ExtraSelected(CollectionViewDrawableTapArgs args)
    {
        // Taps are ignored unless the binding context is an ExtrasPageModel.
        if (BindingContext is not ExtrasPageModel model) return;

        // The cast throws if the tapped data is not an ExtraViewModel.
        var extra = (ExtraViewModel)args.Data!;

        if (extra.ItemIsSelected)
            model.RemoveExtraCommand.Execute(extra);
        else
            model.AddExtraCommand.Execute(extra);
    }
}

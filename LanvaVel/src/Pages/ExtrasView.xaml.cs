/*
 * Routes taps on the extras list: a tap near the right edge of a checked extra raises its
 * quantity, any other tap hands the extra to the page model, and the list is then redrawn.
 */
using LanvaVel.CustomControls;
using LanvaVel.PageModels;
using LanvaVel.ViewModels;
using CommunityToolkit.Mvvm.Input;
using FenteTia.Models;

namespace LanvaVel.Pages;

public partial class ExtrasView : ContentView
{
    public ExtrasView()
	{
        InitializeComponent();

        extrasDrawableCollectionView.TapCommand = new RelayCommand<CollectionViewDrawableTapArgs>(ExtraSelected);
    }


    [RelayCommand]
    private void ExtraSelected(CollectionViewDrawableTapArgs args)
    {
        var extra = args.Item as ExtraViewModel;

        // The rightmost 50 units of a checked item raise its quantity; with ItemWidth 300, a tap
        // at 260 increments Qnt, while a tap at 240 goes to vm.Extra.
        if ( extra.IsChecked && args.TapX > args.ItemWidth - 50 )
        {
            extra.Qnt++;
        }
        else
        {
            if (BindingContext is ExtrasPageModel vm)
            {
                vm.Extra(extra);
            }
        }

        extrasDrawableCollectionView.Invalidate();
    }
}

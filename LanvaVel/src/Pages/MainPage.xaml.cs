/*
 * Hosts the main screen, a page with no navigation bar that places the table view owned by its
 * MainPageModel binding context into rootGrid. Each time the page appears, and when a tablesView
 * property change is raised on the page, an earlier view marked with the tablesView AutomationId
 * is removed before the current one is marked and added. The hardware back button is swallowed.
 */
using CommunityToolkit.Maui.Views;
using LanvaVel.Models;
using LanvaVel.PageModels;
using LanvaVel.Services;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using LanvaVel;
using LanvaVel.Converters;
using LanvaVel.CustomControls;
using LanvaVel.Views;


namespace LanvaVel.Pages;

public partial class MainPage : ContentPage
{

    MainPageModel vm;
    protected override void OnAppearing()
    {
        try
        {
            base.OnAppearing();


            // If the binding context is not a MainPageModel, vm is null and the next line throws,
            // and the catch rethrows it.
            vm = BindingContext as MainPageModel;

            if (!rootGrid.Children.Contains(vm.tablesView))
            {
                // FirstOrDefault finds no earlier view on first appearance.
                rootGrid.Children.Remove(rootGrid.Children.OfType<View>().FirstOrDefault(v => v.AutomationId == "tablesView"));
                vm.tablesView.AutomationId = "tablesView";
                // This places the view at column 0, row 1.
                rootGrid.Add(vm.tablesView, 0, 1);
            }


        }
        catch (Exception)
        {
            throw;
        }

    }
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            case nameof(vm.tablesView):
                if (!rootGrid.Children.Contains(vm.tablesView))
                {
                    // This branch finds the old view by its x:Name rather than its AutomationId,
                    // and the new view is added without a column or row.
                    rootGrid.Children.Remove(rootGrid.FindByName("tablesView") as View);
                    vm.tablesView.AutomationId = "tablesView";
                    // Add the new tablesView to the rootGrid
                    rootGrid.Children.Add(vm.tablesView);
                }
                break;
            default:
                break;
        }
    }
    public MainPage()
    {

        InitializeComponent();

        NavigationPage.SetHasNavigationBar(this, false);



    }

    /// <summary>
    /// Returning true marks the back press as handled, so the page is not popped.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        //ignore back button
        return true;
    }
}

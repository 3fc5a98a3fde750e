/*
 * Each time the page appears, it takes the view held by its bound model and places it in column 0,
 * row 1 of the root grid.
 */
using LanvaVel.PageModels;
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace LanvaVel.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TablesPage : ContentPage
{
    public TablesPage()
    {
        InitializeComponent();

        // Hides the navigation bar while this page is shown.
        NavigationPage.SetHasNavigationBar(this, false);
    }

    protected override void OnAppearing()
    {
        try
        {
            var vm = BindingContext as TablesPageModel;
            if (vm == null || vm.tablesView == null) return;
            base.OnAppearing();

            // Checking first keeps repeated appearances from adding the same view twice.
            if (rootGrid.Children.Contains(vm.tablesView) == false)
            {
                vm = BindingContext as TablesPageModel;
                rootGrid.Add(vm.tablesView, 0, 1);
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
}

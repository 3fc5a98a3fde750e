/*
 * Focuses the search box shortly after the page appears, runs its bound search command on each
 * text change, and unfocuses it when a search is submitted.
 */
using System;
using System.Threading.Tasks;

using Microsoft.Maui;
using Microsoft.Maui.Controls;

using LanvaVel.PageModels;
using LanvaVel.ViewModels;

using CommunityToolkit.Mvvm.Input;

namespace LanvaVel.Pages;

public partial class ProductSearchPage : ContentPage
{
    public ProductSearchPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The delay runs off the UI thread, so the focus call goes back through the Dispatcher.
        Task.Run(async () =>
        {
            await Task.Delay(400);
            Dispatcher.Dispatch(() => searchBox.Focus());
        });
    }

    void searchBox_TextChanged(System.Object sender, TextChangedEventArgs e)
    {
        searchBox.SearchCommand?.Execute(searchBox.Text);
    }

    void searchBox_Search(System.Object sender, System.EventArgs e)
    {
        searchBox.Unfocus();
    }
}

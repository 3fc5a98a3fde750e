/*
 * Handles the back button by unwinding state in the bound ChatPageModel: closing an open
 * conversation first, then hiding contact selection, and only then leaving the page.
 */
using LanvaVel.PageModels;
using Microsoft.Maui.Controls;

namespace LanvaVel.Pages;

public partial class ChatPage : ContentPage
{
    public ChatPage()
	{
		InitializeComponent();
	}

    protected override bool OnBackButtonPressed()
    {
        var viewModel = BindingContext as ChatPageModel;

        if (viewModel.SelectedConversation != null)
        {
            viewModel.SelectedConversation = null;
            // Returning true consumes the press, so the page stays open.
            return true;
        }
        else if (viewModel.IsContactSelectionVisible)
        {
            viewModel.IsContactSelectionVisible = false;
            return true;
        }
        else
        {
            return base.OnBackButtonPressed(); // allow default¨back beaviour
        }
    }
}

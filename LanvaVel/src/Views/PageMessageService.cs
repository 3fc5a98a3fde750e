/*
 * Adapts IMessageService to MAUI dialogs shown on the one ContentPage passed in at construction;
 * every alert carries the same fixed title.
 */
using System;
using System.Threading.Tasks;
using LanvaVel.Services;
using Microsoft.Maui.Controls;

namespace LanvaVel.Views;

class PageMessageService : IMessageService
{
    ContentPage page;

    public PageMessageService(ContentPage page)
    {
        this.page = page;
    }

    public async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] options)
    {
        return await page.DisplayActionSheet(title, cancel, destruction, options);
    }

    public async Task<bool> DisplayMessage(string message, string buttonOk, string cancel)
    {
        // With no cancel label the alert has a single button, so the result is true once it
        // closes.
        if (cancel == null)
        {
            await page.DisplayAlert("KALYPSO", message, buttonOk);
            return true;
        }

        return await page.DisplayAlert("KALYPSO", message, buttonOk, cancel);
    }

}

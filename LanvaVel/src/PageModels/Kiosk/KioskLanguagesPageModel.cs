/*
 * Lets the kiosk customer pick a display language and an order type before the catalogue opens.
 * Picking a language switches the process-wide and current-thread cultures, resets the localized
 * strings and rebuilds this page. It then stores the matching language id on the shared
 * KioskService, where the catalogue queries read it. Picking an order type opens the order page
 * with that type string.
 */
using CommunityToolkit.Mvvm.Input;
using FreshMvvm.Maui;
using LanvaVel.Services;

namespace LanvaVel.PageModels.Kiosk;

internal partial class KioskLanguagesPageModel : FreshBasePageModel
{
    private readonly KioskService kioskService;

    public KioskSettings? KioskSettings => App.Model.KioskSettings;

    public KioskLanguagesPageModel(KioskService kioskService)
    {
        this.kioskService = kioskService;
    }

    [RelayCommand]
    private async Task ShowCatalogueAsync(string orderType)
    {
        await PushPageModel<KioskOrderPageModel>(orderType);
    }

    [RelayCommand]
    private async Task SetLanguageAsync(string culture)
    {
        var ci = new System.Globalization.CultureInfo(culture);
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = ci;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = ci;

        System.Threading.Thread.CurrentThread.CurrentCulture = ci;
        System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

        L10n.Reset();

        // A new copy of this page is pushed and the earlier one removed from navigation, so the
        // visible page is rebuilt under the new culture.
        await PushPageModel<KioskLanguagesPageModel>();
        RemoveFromNavigation<KioskLanguagesPageModel>(false);

        if (App.Model.Languages?.Any() == true)
        {
            // Matching is by prefix, so "el" matches a language whose Culture is "el-GR"; with no
            // match the stored id becomes null.
            var crvalue = App.Model.Languages.FirstOrDefault(x => x.Culture.StartsWith(culture))?.Id;
            kioskService.LanguageId = crvalue;
        }
    }
}

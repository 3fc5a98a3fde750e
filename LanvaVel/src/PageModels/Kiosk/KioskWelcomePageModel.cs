/*
 * Prepares the kiosk on its welcome screen before orders can start. Init makes sure the server
 * proxy exists, then re-downloads languages, categories, items, price lists and settings into
 * storage. It then reads the kiosk settings from the proxy and fills the shared app model with the
 * logo, banners, a default colour and the allowed payment methods. IsBusy is set while this runs,
 * and StartOrder ignores taps while it is set.
 */
using CommunityToolkit.Mvvm.Input;
using FreshMvvm.Maui;
using LanvaVel.Helpers;
using LanvaVel.Models.Kiosk;
using LanvaVel.Services;
using FenteTia.Models;
using FenteTia.Proxy;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace LanvaVel.PageModels.Kiosk;

public partial class KioskWelcomePageModel : FreshBasePageModel
{
    private readonly IDataStorageService _storageService;
    private bool _isBusy;
    private ObservableCollection<KioskBannerModel> _banners = new();
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value)
                return;

            _isBusy = value;
            RaisePropertyChanged("IsBusy");
        }
    }
    public ObservableCollection<KioskBannerModel> Banners
    {
        get => _banners;
        set => SetProperty(ref _banners, value, "Banners");
    }

    public KioskSettings? KioskSettings => App.Model.KioskSettings;

    public KioskWelcomePageModel(IDataStorageService storageService)
    {
        _storageService = storageService;
    }

    public override async void Init(object initData)
    {
        IsBusy = true;
        // Initialization is started here only when no other caller is already running it; if one
        // is, the proxy may still be null at the check below.
        if (App.Model.Proxy == null && App.Model.IsProxyInitializing == false)
            await App.Model.InitProxyAsync();

        // Without a proxy nothing can be downloaded, so the page is released at once.
        if (App.Model.Proxy == null)
        {
            IsBusy = false;
            return;
        }

        // Local files are refreshed before the settings are requested.
        await DownloadFiles();

        // The setup entry with id 264 is requested, and the first string returned is parsed as the
        // kiosk settings JSON.
        var settings = await App.Model.Proxy.GetSetupAsync([264]);

        try
        {
            // A parse failure or any later error in this block is caught, which keeps whatever was
            // set so far and still clears IsBusy below.
            App.Model.KioskSettings = JsonSerializer.Deserialize<KioskSettings>(settings[0]);
            if (App.Model.KioskSettings is not null)
            {
                App.Model.KioskSettings.Logo = ImageHelper.MakeUrl(App.Model.KioskSettings.Logo);
                foreach (var imageUrl in App.Model.KioskSettings.Banners)
                    Banners.Add(new KioskBannerModel { ImageUrl = ImageHelper.MakeUrl(imageUrl) });
                
                if (string.IsNullOrWhiteSpace(App.Model.KioskSettings.ColorHex))
                    App.Model.KioskSettings.ColorHex = "#FF0000";

                var paymentMethods = await App.Model.Proxy.GetCreditCardsAsync();
                // When the settings list payment methods, only cards whose ccardid is in that list
                // are kept. With no list configured, no payment methods are offered.
                if (App.Model.KioskSettings.PaymentMethods?.Any() == true)
                {
                    paymentMethods = [.. paymentMethods.Where(x => App.Model.KioskSettings.PaymentMethods.Contains(x.ccardid))];
                    foreach (var item in paymentMethods)
                    {
                        if (string.IsNullOrWhiteSpace(item.ImageUrl)) continue;
                        item.ImageUrl = ImageHelper.MakeUrl(item.ImageUrl);
                    }
                }
                else
                    paymentMethods = [];

                App.Model.PaymentTypes = paymentMethods;
            }
        }catch { }

        IsBusy = false;
    }

    /// <summary>
    /// Languages are loaded first because the loop below needs their ids. After the clear, the
    /// language-neutral categories and items are downloaded, then one set for each language, then
    /// the price lists and settings.
    /// </summary>
    private async Task DownloadFiles()
    {
        await App.Model.DownloadLanguages();
        App.Model.Languages = await _storageService.GetLanguagesAsync();

        await App.Model.ClearAllFilesAsync();

        await App.Model.DownloadCategories();
        await App.Model.DownloadItems();

        foreach (var lang in App.Model.Languages)
        {
            await App.Model.DownloadCategories(lang.Id);
            await App.Model.DownloadItems(lang.Id);
        }

        await App.Model.DownloadPricelists();
        await App.Model.DownloadSettings();
    }

    protected override void ViewIsAppearing()
    {

    }

    protected override void ViewIsDisappearing()
    {
    }

    [RelayCommand]
    private async Task StartOrder()
    {
        // Taps while loading is in progress are ignored.
        if (IsBusy == true) return;
        await PushPageModel<KioskLanguagesPageModel>(null, null);
    }
}

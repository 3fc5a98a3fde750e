using System.Net;
using System.Text.Json;
using FenteTia.Discovery;
using FenteTia.Models;
using FenteTia.Notifications;
using FenteTia.Proxy;
using LanvaVel.Models;
using LanvaVel.Services;
using LanvaVel.ViewModels;

namespace LanvaVel;

/// <summary>
/// The app-wide state behind App.Model. It is created with new in the App constructor, so whatever it
/// needs from the container it takes from IPlatformApplication.Current.Services.
/// </summary>
public class AppModel
{
    /// <summary>
    /// The server's HTTP port (its REST root is http://{ip}:31514/FENLEVIA/) and its notifications
    /// port; runs against a local server may point them elsewhere.
    /// </summary>
    public static int ServerPort { get; set; } = 31514;
    public static int NotificationsPort { get; set; } = 1050;

    /// <summary>
    /// The server used when ServerSetting is "cloud" (the tenant key tells the tenant). No address is
    /// given by default.
    /// </summary>
    public static string CloudServerUrl { get; set; }

    /// <summary>
    /// Which server and tenant the local files were downloaded from.
    /// </summary>
    const string FilesOriginKey = "FilesOrigin_key";

    /// <summary>
    /// The notifications the waiter screens handle.
    /// </summary>
    static readonly NotifyTypes[] DefaultNotifications =
    {
        NotifyTypes.TablesUpdates, NotifyTypes.NewMessage, NotifyTypes.ServerConnectToOtherDevice, NotifyTypes.UPDATE_FILES
    };

    /// <summary>
    /// Free, then the colours the enumFREE states are named after; TablesColorSetting can replace them
    /// in the same order ("#RRGGBB" separated by commas or semicolons; an empty entry keeps the default).
    /// </summary>
    static readonly Color[] DefaultTableColors =
    {
        Colors.LightGray, Colors.Green, Colors.Blue, Colors.Yellow, Colors.Red, Colors.Magenta, Colors.Brown, Colors.Orange
    };

    public Settings AppSettings { get; set; } = new Settings();

    public FenleViaProxy Proxy { get; set; }
    public bool IsProxyInitializing => proxyInitialization is { IsCompleted: false };
    public bool ConnectionError { get; set; }
    public ServerInfo CurrentConnectedServer { get; private set; } = new ServerInfo();
    public FenleViaNotifications Notifications { get; set; }

    public SERVIT LoggedInUser { get; set; }
    public Station Station { get; set; }

    /// <summary>
    /// Table id → its view model, for every table on every floor.
    /// </summary>
    public Dictionary<int, TableViewModel> Tables { get; } = new Dictionary<int, TableViewModel>();
    public FLATS CurrentFlat { get; set; }
    public bool IsTablesSettingChanged { get; set; }

    public bool YouMustDownloadFiles { get; set; }
    public int NumberFailedOrders { get; set; }
    public int NumberOfUnreadMessages { get; set; }
    public bool IsMainPageAppearing { get; set; }
    public bool IsPluVisible { get; set; }

    public KioskSettings KioskSettings { get; set; }
    public IEnumerable<CreditCard> PaymentTypes { get; set; }
    public List<KKModel> InvoiceTypes { get; set; }
    public KKModel DefaultReceipt { get; set; }
    public Customer RetailCustomer { get; set; }
    public IEnumerable<Languages> Languages { get; set; }

    /// <summary>
    /// This device's id (the Android id), sent with every call; read once and kept in the settings.
    /// </summary>
    public string HardwareId
    {
        get
        {
            if (string.IsNullOrEmpty(AppSettings.DeviceIDSetting))
                AppSettings.DeviceIDSetting = new DeviceIdService().GetDeviceID();
            return AppSettings.DeviceIDSetting;
        }
    }

    /// <summary>
    /// A local printer is set (a Bluetooth address or "embedded"), so print jobs are printed here.
    /// </summary>
    public bool UseLocalPrinter => !string.IsNullOrWhiteSpace(AppSettings.LocalPrinterSetting);

    public AppTheme Theme => AppSettings.EnableDarkModeSetting ? AppTheme.Dark : (Application.Current?.RequestedTheme ?? AppTheme.Light);

    public Color BackgroundColor => Theme == AppTheme.Dark ? Colors.Black : Colors.White;

    /// <summary>
    /// One colour for each enumFREE value, indexed by (int)State.
    /// </summary>
    public IReadOnlyList<Color> TableColors
    {
        get
        {
            var colors = (Color[])DefaultTableColors.Clone();
            var custom = AppSettings.TablesColorSetting?.Split(',', ';') ?? [];
            for (int i = 0; i < custom.Length && i < colors.Length; i++)
            {
                if (Color.TryParse(custom[i].Trim(), out var color))
                    colors[i] = color;
            }
            return colors;
        }
    }

    IDataStorageService DataStorage => IPlatformApplication.Current.Services.GetRequiredService<IDataStorageService>();

    #region Server

    /// <summary>
    /// Builds Proxy for the server in the settings: "cloud" (CloudServerUrl with the tenant key), an
    /// IP address, or a server name that discovery turns into an address (looked up again once
    /// CurrentConnectedServer.IpExpiresAt has passed). On failure Proxy stays as it was and
    /// ConnectionError is set. The user's credentials carry over to the new proxy. A call made while
    /// one is in progress waits for that one.
    /// </summary>
    public Task InitProxyAsync() => proxyInitialization is { IsCompleted: false } ? proxyInitialization : proxyInitialization = InitializeProxyAsync();

    Task proxyInitialization;

    async Task InitializeProxyAsync()
    {
        try
        {
            string server = AppSettings.ServerSetting?.Trim();
            string baseUrl;
            ServerInfo connected;
            if (server == "cloud")
            {
                if (string.IsNullOrEmpty(CloudServerUrl))
                {
                    ConnectionError = true;
                    return;
                }
                baseUrl = CloudServerUrl;
                connected = new ServerInfo { Name = server, Ip = new Uri(CloudServerUrl).Host, IpExpiresAt = DateTime.MaxValue };
            }
            else if (IPAddress.TryParse(server, out _))
            {
                connected = new ServerInfo { Ip = server, IpExpiresAt = DateTime.MaxValue };
                baseUrl = $"http://{server}:{ServerPort}/FENLEVIA/";
            }
            else if (!string.IsNullOrEmpty(server))
            {
                var found = await new FenleViasDiscovery().SearchServers();
                connected = found.FirstOrDefault(s => string.Equals(s.Name, server, StringComparison.OrdinalIgnoreCase));
                if (connected == null)
                {
                    ConnectionError = true;
                    return;
                }
                baseUrl = $"http://{connected.Ip}:{ServerPort}/FENLEVIA/";
            }
            else
            {
                ConnectionError = true;
                return;
            }

            var old = Proxy;
            var proxy = new FenleViaProxy(baseUrl, HardwareId, AppInfo.Current.Name, TimeSpan.FromSeconds(30));
            proxy.api.StationId = AppSettings.StationSetting.ToString();
            if (server == "cloud")
                proxy.api.TenandKey = AppSettings.TenantKeySetting;
            if (old != null)
            {
                proxy.Username = old.Username;
                proxy.IdUser = old.IdUser;
            }
            Proxy = proxy;
            old?.Dispose();
            Station = new Station { stationid = AppSettings.StationSetting };

            bool serverChanged = CurrentConnectedServer.Ip != connected.Ip;
            CurrentConnectedServer = connected;
            ConnectionError = false;

            if (Notifications?.IsWorking == true && serverChanged)
                await Notifications.ChangeServer(connected.Ip, AppSettings.StationSetting, NotificationsTenantKey);
            else if (Notifications?.IsWorking != true)
                await ConnectToNotifications(null);
        }
        catch (Exception)
        {
            ConnectionError = true;
        }
    }

    string NotificationsTenantKey => AppSettings.ServerSetting == "cloud" ? AppSettings.TenantKeySetting : "";

    /// <summary>
    /// True when the server or tenant in the settings is not the one the local files came from; the
    /// caller then clears them. Before any download there is nothing to clear.
    /// </summary>
    public Task<bool> CheckProxyForChangesAsync()
    {
        string origin = Preferences.Get(FilesOriginKey, string.Empty);
        return Task.FromResult(origin.Length > 0 && origin != FilesOrigin);
    }

    string FilesOrigin => AppSettings.ServerSetting + "|" + AppSettings.TenantKeySetting;

    /// <summary>
    /// Opens the notifications channel to the current server for these types (null: the waiter
    /// screens' set), closing any channel already open.
    /// </summary>
    public async Task ConnectToNotifications(IEnumerable<NotifyTypes> types)
    {
        if (Notifications == null)
        {
            Notifications = new FenleViaNotifications { Port = NotificationsPort };
            Notifications.FenleViaNotificationReceived += Notifications_FenleViaNotificationReceived;
        }
        if (Notifications.IsWorking)
            Notifications.Shutdown();

        await Notifications.Start(CurrentConnectedServer.Ip, AppSettings.StationSetting, NotificationsTenantKey, types ?? DefaultNotifications);
    }

    void Notifications_FenleViaNotificationReceived(object sender, FenleViaNotifications.FenleViaNotificationReceivedEventArgs data)
    {
        // The server tells when the catalogue files changed; the main page then offers a download.
        if (data.NotificationType == NotifyTypes.UPDATE_FILES)
            YouMustDownloadFiles = true;
    }

    #endregion

    #region Tables

    /// <summary>
    /// Fills Tables from the tables saved with the last download.
    /// </summary>
    public async Task LoadLocalTables()
    {
        var tables = await DataStorage.GetTablesAsync();
        Tables.Clear();
        foreach (var table in tables)
            Tables[table.Id] = table;
    }

    /// <summary>
    /// Asks the server for the state of the tables on this floor (-1: all floors) and sets it on the
    /// tables in Tables. A failed call sets ConnectionError and leaves the states as they were.
    /// </summary>
    public async Task FetchAndSetTablesState(int idFlat)
    {
        if (Proxy == null)
            return;
        try
        {
            var states = await Proxy.GetTablesStateAsync(idFlat);
            if (states == null)
            {
                ConnectionError = true;
                return;
            }
            foreach (var state in states)
            {
                if (Tables.TryGetValue(state.TID, out var table))
                    table.State = (enumFREE)state.State;
            }
            ConnectionError = false;
        }
        catch (Exception)
        {
            ConnectionError = true;
        }
    }

    #endregion

    #region Local files

    /// <summary>
    /// Drops every downloaded file and what was read from them.
    /// </summary>
    public async Task ClearAllFilesAsync()
    {
        await DataStorage.PurgeAllAsync();
        Tables.Clear();
        CurrentFlat = null;
        PaymentTypes = null;
        InvoiceTypes = null;
        DefaultReceipt = null;
        RetailCustomer = null;
        Preferences.Remove(FilesOriginKey);
    }

    /// <summary>
    /// Downloads everything the app keeps locally: floors, tables (also into Tables), categories and
    /// products (also in this language), price lists, languages and stock.
    /// </summary>
    public async Task DownloadFilesFromServerAsync(int? idLang)
    {
        var storage = DataStorage;
        await storage.SaveFlatsAsync(await Proxy.GetFlatsAsync() ?? []);

        var tables = DeepClone<TableViewModel[]>(await Proxy.GetTablesAsync() ?? []);
        await storage.SaveTablesAsync(tables);
        Tables.Clear();
        foreach (var table in tables)
            Tables[table.Id] = table;
        IsTablesSettingChanged = false;

        // The default texts, which the order pages read, and the user's language beside them.
        await DownloadCategories();
        await DownloadItems();
        if (idLang != null)
        {
            await DownloadCategories(idLang);
            await DownloadItems(idLang);
        }
        await DownloadPricelists();
        await DownloadLanguages();
        var stock = await Proxy.GetITEMS_APOTHEMA();
        if (stock != null)
            await storage.SaveProductsStockAsync(stock);

        Preferences.Set(FilesOriginKey, FilesOrigin);
    }

    public async Task DownloadCategories(int? idLang = null)
    {
        await DataStorage.SaveCategoriesAsync(await Proxy.GetCategoriesAsync(idLang) ?? [], idLang);
    }

    public async Task DownloadItems(int? idLang = null)
    {
        await DataStorage.SaveProductsAsync(await Proxy.GetItemsAsync(idLang) ?? [], idLang);
    }

    public async Task DownloadPricelists()
    {
        await DataStorage.SavePricelistsAsync(await Proxy.GetAllTimokatAsync() ?? []);
    }

    public async Task DownloadLanguages()
    {
        await DataStorage.SaveLanguagesAsync(await Proxy.GetLanguageDescr() ?? []);
    }

    /// <summary>
    /// The server setup the app keeps in memory: the invoice series, the default receipt (setup 13)
    /// and the retail customer (setup 38).
    /// </summary>
    public async Task DownloadSettings()
    {
        InvoiceTypes = (await Proxy.GetKKAsync(false))?.ToList();
        var setup = await Proxy.GetSetupAsync(13, 38);
        DefaultReceipt = setup?.Length > 0 ? InvoiceTypes?.FirstOrDefault(k => k.KK == setup[0]) : null;
        RetailCustomer = setup?.Length > 1 && int.TryParse(setup[1], out int retailId) ? await Proxy.GetCustomerByIdAsync(retailId) : null;
    }

    #endregion

    /// <summary>
    /// A copy made through JSON, so the copy may be of another type than the source (a derived view
    /// model, or a model from its view model).
    /// </summary>
    public T DeepClone<T>(object source)
    {
        return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(source, source?.GetType() ?? typeof(object)));
    }
}

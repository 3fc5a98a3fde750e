using System.Windows.Input;
using FreshMvvm.Maui;
using LanvaVel.Models;
using LanvaVel.PageModels.Kiosk;
using LanvaVel.Services;
using FenteTia.Models;

namespace LanvaVel.PageModels
{
    /// <summary>
    /// The first page: the user logs in with a password typed on the page's keypad. App creates it through
    /// FreshBasePageModel.ResolvePage, which needs the public parameterless constructor.
    /// </summary>
    partial class LoginPageModel : FreshBasePageModel
    {
        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                if (_password == value) return;
                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        private bool _loggingIn = false;
        public bool LoggingIn
        {
            get { return _loggingIn; }
            set
            {
                if (_loggingIn == value) return;
                _loggingIn = value;
                RaisePropertyChanged(nameof(LoggingIn));
            }
        }

        private bool _isConnected = false;
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected == value) return;
                _isConnected = value;
                RaisePropertyChanged(nameof(IsConnected));
            }
        }

        private WifiNetworkInfo? _networkInfo;
        public WifiNetworkInfo? NetworkInfo
        {
            get { return _networkInfo; }
            set
            {
                if (Equals(_networkInfo, value))
                    return;
                _networkInfo = value;
                RaisePropertyChanged(nameof(NetworkInfo));
            }
        }

        private bool _isNewUpdateAvailable = false;
        public bool IsNewUpdateAvailable
        {
            get { return _isNewUpdateAvailable; }
            set
            {
                if (_isNewUpdateAvailable == value) return;
                _isNewUpdateAvailable = value;
                RaisePropertyChanged(nameof(IsNewUpdateAvailable));
            }
        }

        public string ApplicationVersion => AppInfo.Version.ToString();

        /// <summary>Logs in with Password (the return key of the password entry and the Login button).</summary>
        public ICommand LoginCommand { get; protected set; }

        /// <summary>Checks the connection to the server, then opens the network test (tapping the network line).</summary>
        public ICommand TestConnectionCommand { get; protected set; }

        /// <summary>Opens the update download (the button shown when IsNewUpdateAvailable).</summary>
        public ICommand DownloadUpdateCommand { get; protected set; }

        /// <summary>The keypad's digit and separator keys append to Password.</summary>
        public ICommand NumberCommand => new Command(num => Password += num.ToString());

        /// <summary>The keypad's backspace drops Password's last character.</summary>
        public ICommand BackspaceCommand => new Command(() =>
        {
            if (Password?.Length > 0)
                Password = Password.Remove(Password.Length - 1);
        });

        public LoginPageModel()
        {
            LoginCommand = new Command(async () => await LoginAsync(Password));
            TestConnectionCommand = new Command(async () => { await TestConnectionAsync(); await PushPageModel<NetworkTestPageModel>(); });
            DownloadUpdateCommand = new Command(async () => await PushPageModel<AppUpdatePageModel>());
        }

        /// <summary>
        /// Shows whether the server answers and has a newer version. The kiosk, the customer queue
        /// monitor, the kitchen display and the order-status setters log in by themselves with the
        /// password kept in the settings. A device with no server set opens the setup wizard.
        /// </summary>
        protected override async void ViewIsAppearing()
        {
            if (string.IsNullOrEmpty(App.Model.AppSettings.ServerSetting))
            {
                await PushPageModel<SetupDevicePageModel>();
                return;
            }
            await TestConnectionAsync();

            var settings = App.Model.AppSettings;
            if (settings.Mode is "kiosk" or "customer-queue" or "kitchen" or "order-status-queue" or "order-status-kitchen" && !string.IsNullOrEmpty(settings.LoginPassword))
                await LoginAsync(settings.LoginPassword);
        }

        /// <summary>
        /// The check-in page pops back here with its InitData once the shift is open; the login
        /// is then made again.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            if (returnedData is CheckInPageModel.InitData data && data.Action == CheckInPageModel.InitData.CheckAction.CheckIn)
                await LoginAsync(data.UserPassword);
        }

        async Task TestConnectionAsync()
        {
            try
            {
                NetworkInfo = IPlatformApplication.Current.Services.GetRequiredService<IConnectionManager>().GetCurrentWifiInfo();
                if (App.Model.Proxy == null && !string.IsNullOrEmpty(App.Model.AppSettings.ServerSetting))
                    await App.Model.InitProxyAsync();

                var status = App.Model.Proxy == null ? null : await App.Model.Proxy.GetStatusAsync();
                IsConnected = status != null;
                IsNewUpdateAvailable = Version.TryParse(status?.MobileXVersion, out var lastVersion) && lastVersion > AppInfo.Version;
            }
            catch (Exception)
            {
                IsConnected = false;
            }
        }

        /// <summary>
        /// Logs the user in through the server, then opens the page of the app's mode in place of
        /// this one: the tables (normal), the kiosk, the customer queue monitor, the kitchen display or
        /// the order-status setter (for the queue monitor, or marking orders kitchen-ready).
        /// </summary>
        async Task LoginAsync(string password)
        {
            if (LoggingIn || string.IsNullOrWhiteSpace(password))
                return;

            LoggingIn = true;
            try
            {
                if (App.Model.Proxy == null)
                    await App.Model.InitProxyAsync();
                if (App.Model.Proxy == null)
                {
                    IsConnected = false;
                    await DisplayAlert("KALYPSO", L10n.Localize("ConnectionError"), L10n.Localize("OK"));
                    return;
                }

                var user = await App.Model.Proxy.LoginAsync(password);
                IsConnected = !App.Model.Proxy.api.LastRequestFaild;
                if (user == null)
                {
                    if (App.Model.Proxy.api.LastRequestErrorCode == 428)
                    {
                        // The server wants the shift opened first; the mode of check-in is setup 174.
                        var setup = await App.Model.Proxy.GetSetupAsync(174);
                        int.TryParse(setup?.FirstOrDefault(), out var checkInMode);
                        await PushPageModel<CheckInPageModel>(new CheckInPageModel.InitData
                        {
                            UserPassword = password,
                            Mode = (CheckInModes)checkInMode,
                            Action = CheckInPageModel.InitData.CheckAction.CheckIn
                        });
                    }
                    else
                    {
                        await DisplayAlert("KALYPSO", L10n.Localize("WrongPassword"), L10n.Localize("OK"));
                    }
                    return;
                }

                App.Model.LoggedInUser = user;
                App.Model.Proxy.Username = user.FullName;
                App.Model.Proxy.IdUser = user.id.ToString();
                Password = string.Empty;

                // The login page is the root; it is removed once the mode page is on top of it.
                var rootNav = Application.Current.MainPage as NavigationPage;
                var oldRoot = rootNav.Navigation.NavigationStack.First();

                switch (App.Model.AppSettings.Mode)
                {
                    case "kiosk":
                        await PushPageModel<KioskWelcomePageModel>();
                        break;
                    case "customer-queue":
                        await PushPageModel<CustomerQueueMonitorPageModel>();
                        break;
                    case "kitchen":
                        await PushPageModel<KitchenPageModel>();
                        break;
                    case "order-status-queue":
                        await PushPageModel<OrderStatusSetterPageModel>();
                        break;
                    case "order-status-kitchen":
                        await PushPageModel<OrderStatusSetterPageModel>("kitchen");
                        break;
                    default:
                        await PushPageModel<MainPageModel>();
                        break;
                }

                await Task.Delay(2000);
                rootNav.Navigation.RemovePage(oldRoot);
            }
            catch (Exception)
            {
                IsConnected = false;
            }
            finally
            {
                LoggingIn = false;
            }
        }
    }
}

using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using FenteTia.Discovery;
using FreshMvvm.Maui;
using LanvaVel.Services;
using PrisaRix.Hardware;

namespace LanvaVel.PageModels
{
    /// <summary>
    /// The setup wizard of a new device, opened by the login page while no server is set. Its steps are
    /// the page's states, in order: SearchWifi (a network in range is chosen and joined), SearchServers
    /// (the servers that answer discovery; the one chosen becomes the server setting), SearchPrinters
    /// (the addresses of the network's /24 that answer a ping) and Completed, after which it closes.
    /// </summary>
    internal class SetupDevicePageModel : FreshBasePageModel
    {
        readonly IConnectionManager connectionManager;
        readonly IARPHandler arpHandler;

        string _currentStep = "SearchWifi";
        public string CurrentStep { get => _currentStep; set { if (SetProperty(ref _currentStep, value)) RaisePropertyChanged(nameof(CanNavigateNext)); } }

        bool _isBusy;
        public bool IsBusy { get => _isBusy; set { if (SetProperty(ref _isBusy, value)) RaisePropertyChanged(nameof(CanNavigateNext)); } }

        string[] _activeWifiNetworks;
        public string[] ActiveWifiNetworks { get => _activeWifiNetworks; set => SetProperty(ref _activeWifiNetworks, value); }

        string _selectedWifi;
        public string SelectedWifi { get => _selectedWifi; set { if (SetProperty(ref _selectedWifi, value)) RaisePropertyChanged(nameof(CanNavigateNext)); } }

        public ObservableCollection<ServerInfo> FoundServers { get; } = new();

        ServerInfo _selectedServer;
        public ServerInfo SelectedServer { get => _selectedServer; set { if (SetProperty(ref _selectedServer, value)) RaisePropertyChanged(nameof(CanNavigateNext)); } }

        public ObservableCollection<PrinterDiscoveryResult> FoundPrinters { get; } = new();

        /// <summary>A step goes on once its choice is made (a network, a server) and nothing is being searched.</summary>
        public bool CanNavigateNext => !IsBusy && CurrentStep switch
        {
            "SearchWifi" => SelectedWifi != null,
            "SearchServers" => SelectedServer != null,
            _ => true,
        };

        public ICommand NextCommand { get; }

        /// <summary>The server chosen is kept as the server setting, by its address (the list shows addresses).</summary>
        public ICommand ServerSelectedCommand { get; }

        public SetupDevicePageModel(IConnectionManager connectionManager, IARPHandler arpHandler)
        {
            this.connectionManager = connectionManager;
            this.arpHandler = arpHandler;
            NextCommand = new Command(async () => await NextAsync());
            ServerSelectedCommand = new Command(() =>
            {
                if (SelectedServer != null)
                    App.Model.AppSettings.ServerSetting = SelectedServer.Ip;
            });
        }

        protected override async void ViewIsAppearing()
        {
            ActiveWifiNetworks = await connectionManager.SearchWifiNetworks();
        }

        async Task NextAsync()
        {
            if (!CanNavigateNext)
                return;
            switch (CurrentStep)
            {
                case "SearchWifi":
                    // A network that can't be joined keeps the wizard on this step.
                    if (!connectionManager.ConnectToWifi(SelectedWifi))
                        return;
                    CurrentStep = "SearchServers";
                    await RunAsync(async () =>
                    {
                        foreach (var server in await new FenleViasDiscovery().SearchServers())
                            FoundServers.Add(server);
                    });
                    break;
                case "SearchServers":
                    CurrentStep = "SearchPrinters";
                    await RunAsync(async () =>
                    {
                        var sweep = new ArpHelper(arpHandler) { PingSweepAddresses = [IPAddress.Parse(connectionManager.GetCurrentWifiInfo().IP)] };
                        sweep.OnPingResult += (_, e) =>
                        {
                            if (e.PingResult)
                                MainThread.BeginInvokeOnMainThread(() => { lock (FoundPrinters) FoundPrinters.Add(e); });
                        };
                        await sweep.PingAllIps(null);
                    });
                    break;
                case "SearchPrinters":
                    CurrentStep = "Completed";
                    break;
                default:
                    await PopPageModel();
                    break;
            }
        }

        async Task RunAsync(Func<Task> work)
        {
            try
            {
                IsBusy = true;
                await work();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Input;
using FreshMvvm.Maui;
using LanvaVel.Services;
using PrisaRix.Hardware;

namespace LanvaVel.PageModels
{
    /// <summary>
    /// The network test: the device's ARP table, and a ping sweep of its Wi-Fi network's /24 listing
    /// each address with whether it answered.
    /// </summary>
    internal class NetworkTestPageModel : FreshBasePageModel
    {
        readonly IConnectionManager connectionManager;
        readonly IARPHandler arpHandler;

        bool _isBusy;
        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

        public ObservableCollection<PrinterDiscoveryResult> ArpResults { get; } = new();

        /// <summary>Lists the ARP table.</summary>
        public ICommand ArpCommand { get; }

        /// <summary>Pings every address of the network's /24; each is listed (or its ARP line marked) with its answer.</summary>
        public ICommand PingCommand { get; }

        /// <summary>Pings the address of the line selected again.</summary>
        public ICommand ArpSelectionCommand { get; }

        public NetworkTestPageModel(IConnectionManager connectionManager, IARPHandler arpHandler)
        {
            this.connectionManager = connectionManager;
            this.arpHandler = arpHandler;
            ArpCommand = new Command(async () => await RunAsync(ReadArpTableAsync));
            PingCommand = new Command(async () => await RunAsync(PingAllAsync));
            ArpSelectionCommand = new Command<PrinterDiscoveryResult>(async line =>
            {
                if (line != null)
                    line.PingResult = (await new Ping().SendPingAsync(line.IpAddress, 250)).Status == IPStatus.Success;
            });
        }

        async Task RunAsync(Func<Task> work)
        {
            if (IsBusy)
                return;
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

        async Task ReadArpTableAsync()
        {
            var table = await arpHandler.ExecuteARP();
            ArpResults.Clear();
            foreach (var line in table)
                ArpResults.Add(line);
        }

        async Task PingAllAsync()
        {
            var sweep = new ArpHelper(arpHandler) { PingSweepAddresses = [IPAddress.Parse(connectionManager.GetCurrentWifiInfo().IP)] };
            // Raised for each address before its ping, then with its answer, from the sweep's threads.
            sweep.OnPingResult += (_, e) => MainThread.BeginInvokeOnMainThread(() =>
            {
                lock (ArpResults)
                {
                    var line = ArpResults.FirstOrDefault(r => r.IpAddress == e.IpAddress);
                    if (line == null)
                        ArpResults.Add(e);
                    else
                        line.PingResult = e.PingResult;
                }
            });
            await sweep.PingAllIps(null);
        }
    }
}

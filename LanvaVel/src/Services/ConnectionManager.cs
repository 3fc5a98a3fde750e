using System.Net;
using Android.Content;
using Android.Net.Wifi;
using LanvaVel.Models;
#if ANDROID
using Platform = Microsoft.Maui.ApplicationModel.Platform;
#else
// MAUI's Platform.AppContext exists only in its Android build.
using Platform = Android.StandIn.Platform;
#endif

namespace LanvaVel.Services
{
    /// <summary>
    /// The device's Wi-Fi through Android's Wi-Fi service: the networks in range, joining one, the
    /// network joined and the device's address on it.
    /// </summary>
    class ConnectionManager : IConnectionManager
    {
        static WifiManager Wifi => (WifiManager)Platform.AppContext.GetSystemService(Context.WifiService);

        /// <summary>Held while the app runs, so Wi-Fi does not sleep.</summary>
        static WifiManager.WifiLock alwaysOn;

        public Task<string[]> SearchWifiNetworks()
        {
            Wifi.StartScan();
            return Task.FromResult(Wifi.ScanResults.Select(r => r.Ssid).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray());
        }

        public bool ConnectToWifi(string ssid, string password)
        {
            var config = new WifiConfiguration { Ssid = $"\"{ssid}\"" };
            if (password != null)
                config.PreSharedKey = $"\"{password}\"";
            var netId = Wifi.AddNetwork(config);
            return netId != -1 && Wifi.EnableNetwork(netId, true);
        }

        public bool ConnectToWifi(string ssid) => ConnectToWifi(ssid, null);

        /// <summary>Android gives the address as an int whose lowest byte is the first octet.</summary>
        public WifiNetworkInfo GetCurrentWifiInfo()
        {
            var info = Wifi.ConnectionInfo;
            return new WifiNetworkInfo { SSID = info.SSID.Trim('"'), IP = new IPAddress(BitConverter.GetBytes(info.IpAddress)).ToString() };
        }

        /// <summary>Android has no call through which an app sets the device's Wi-Fi address.</summary>
        public void SetIp(string ip) => throw new NotSupportedException();

        public bool IsWifiEnabled() => Wifi.IsWifiEnabled;

        public void SetWifiOnOff(bool on) => Wifi.SetWifiEnabled(on);

        public void SetConnectionAlwaysOn()
        {
            alwaysOn ??= Wifi.CreateWifiLock(WifiMode.FullHighPerf, "LanvaVel");
            alwaysOn.Acquire();
        }
    }
}

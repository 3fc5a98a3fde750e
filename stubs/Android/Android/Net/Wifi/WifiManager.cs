// Stands in for Android.Net.Wifi (Mono.Android): the Wi-Fi service, its scan results, the networks the app adds
// and the connection it reports. The networks in range, the one joined, the device's address on it and whether
// Wi-Fi is on are device facts (device.json: WifiNetworks, ConnectedWifi, IpAddress, WifiEnabled).
using System.Net;
using Android.StandIn;

namespace Android.Net.Wifi;

public enum WifiMode
{
    FullHighPerf = 3,
}

public sealed class WifiManager : Java.Lang.Object
{
    static readonly List<WifiConfiguration> configured = new();

    public bool IsWifiEnabled => AndroidDevice.Info.WifiEnabled;

    /// <summary>Turns Wi-Fi on or off; off leaves the network the device had joined.</summary>
    public bool SetWifiEnabled(bool enabled)
    {
        AndroidDevice.Info.WifiEnabled = enabled;
        if (!enabled)
            AndroidDevice.Info.ConnectedWifi = null;
        AndroidDevice.Save();
        return true;
    }

    public bool StartScan() => IsWifiEnabled;

    /// <summary>The networks in range found by the last scan (none with Wi-Fi off).</summary>
    public IList<ScanResult> ScanResults =>
        IsWifiEnabled ? AndroidDevice.Info.WifiNetworks.Select(n => new ScanResult { Ssid = n.Ssid }).ToList() : new List<ScanResult>();

    /// <summary>Adds the network to the configured ones; its id.</summary>
    public int AddNetwork(WifiConfiguration config)
    {
        lock (configured)
        {
            configured.Add(config);
            return configured.Count - 1;
        }
    }

    /// <summary>Joins the configured network <paramref name="netId"/> when it is in range and its key is the network's.</summary>
    public bool EnableNetwork(int netId, bool attemptConnect)
    {
        WifiConfiguration config;
        lock (configured)
            config = configured[netId];
        var ssid = config.Ssid.Trim('"');
        var network = AndroidDevice.Info.WifiNetworks.FirstOrDefault(n => n.Ssid == ssid);
        if (!IsWifiEnabled || network == null || config.PreSharedKey?.Trim('"') != network.Password)
            return false;
        if (attemptConnect)
        {
            AndroidDevice.Info.ConnectedWifi = ssid;
            AndroidDevice.Save();
        }
        return true;
    }

    /// <summary>The network joined and the device's address on it (as Android gives it: an int, first octet lowest).</summary>
    public WifiInfo ConnectionInfo => AndroidDevice.Info.ConnectedWifi is { } ssid
        ? new WifiInfo { SSID = $"\"{ssid}\"", IpAddress = BitConverter.ToInt32(IPAddress.Parse(AndroidDevice.Info.IpAddress).GetAddressBytes()) }
        : new WifiInfo { SSID = "<unknown ssid>" };

    public WifiLock CreateWifiLock(WifiMode lockType, string tag) => new();

    /// <summary>Keeps Wi-Fi from sleeping while held; the stand-in's Wi-Fi never sleeps.</summary>
    public sealed class WifiLock : Java.Lang.Object
    {
        public void Acquire() { }
    }
}

public sealed class ScanResult : Java.Lang.Object
{
    public string Ssid { get; internal set; }
}

public sealed class WifiInfo : Java.Lang.Object
{
    public string SSID { get; internal set; }

    public int IpAddress { get; internal set; }
}

public sealed class WifiConfiguration : Java.Lang.Object
{
    /// <summary>The network's name in double quotes.</summary>
    public string Ssid { get; set; }

    /// <summary>The WPA key in double quotes; null for an open network.</summary>
    public string PreSharedKey { get; set; }
}

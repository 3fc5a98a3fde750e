// Stands in for the Android device itself: its data folder and the device facts Android reports
// (model, manufacturer, name, OS version and API level, screen size, locale, Android id, bonded Bluetooth
// devices, USB devices, the vendor thermal printer, installed payment apps, the app's granted permissions, Wi-Fi
// networks), kept
// in device.json inside that folder. What the device's peripherals receive is written to capture
// files under capture/ there.
using System.Globalization;
using System.Text.Json;

namespace Android.StandIn;

public static class AndroidDevice
{
    public sealed class Facts
    {
        public string Model { get; set; } = "Tablet";
        public string Manufacturer { get; set; } = "Generic";
        public string Name { get; set; } = "Android tablet";
        public string VersionString { get; set; } = "13";
        /// <summary>The Android API level (Build.VERSION.SdkInt) of <see cref="VersionString"/>.</summary>
        public int SdkInt { get; set; } = 33;
        /// <summary>The screen's size in device-independent units (a landscape tablet's).</summary>
        public int ScreenWidth { get; set; } = 1280;
        public int ScreenHeight { get; set; } = 800;
        /// <summary>The device's locale (a Greek tablet's), which Android gives the app as its culture.</summary>
        public string Locale { get; set; } = "el-GR";
        public string AndroidId { get; set; }
        public List<BluetoothPeer> BondedBluetoothDevices { get; set; } = new();
        public List<UsbPeer> UsbDevices { get; set; } = new();
        /// <summary>The vendor's "ThermalPrinter" system service of built-in printer terminals; null where there is none.</summary>
        public ThermalPrinterFacts ThermalPrinter { get; set; }
        /// <summary>Payment apps installed ("viva", "nbg", "epay"); each answers its own intents (PaymentApps).</summary>
        public List<string> PaymentApps { get; set; } = new() { "viva", "nbg", "epay" };
        /// <summary>Runtime permissions the user has granted the app (android.permission.*).</summary>
        public List<string> GrantedPermissions { get; set; } = new();
        /// <summary>"Install unknown apps" is allowed for the app (PackageManager.CanRequestPackageInstalls).</summary>
        public bool CanRequestPackageInstalls { get; set; }
        /// <summary>Wi-Fi networks in range.</summary>
        public List<WifiNetwork> WifiNetworks { get; set; } = new() { new() { Ssid = "Restaurant" } };
        /// <summary>The SSID of the Wi-Fi network the device has joined; null for none (a new device).</summary>
        public string ConnectedWifi { get; set; }
        /// <summary>The device's address on its Wi-Fi network: loopback here, so the network's /24 is 127.0.0.x.</summary>
        public string IpAddress { get; set; } = "127.0.0.1";
        public bool WifiEnabled { get; set; } = true;
    }

    /// <summary>A Wi-Fi network in range: its SSID and WPA key (null for an open network).</summary>
    public sealed class WifiNetwork
    {
        public string Ssid { get; set; }
        public string Password { get; set; }
    }

    /// <summary>A bonded (paired) Bluetooth device and the service UUIDs it offers.</summary>
    public sealed class BluetoothPeer
    {
        public string Address { get; set; }
        public string Name { get; set; }
        public List<string> Uuids { get; set; } = new();
    }

    /// <summary>A USB device on the host port, with its interfaces and endpoints.</summary>
    public sealed class UsbPeer
    {
        public string DeviceName { get; set; }
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public string ManufacturerName { get; set; }
        /// <summary>The user allowed the app to use the device.</summary>
        public bool Permission { get; set; } = true;
        public List<UsbInterfaceFacts> Interfaces { get; set; } = new();
    }

    public sealed class UsbInterfaceFacts
    {
        public int Class { get; set; }
        public int Subclass { get; set; }
        public List<UsbEndpointFacts> Endpoints { get; set; } = new();
    }

    public sealed class UsbEndpointFacts
    {
        /// <summary>"In" or "Out".</summary>
        public string Direction { get; set; }
        /// <summary>"Bulk", "Interrupt", "Control" or "Isochronous".</summary>
        public string Type { get; set; } = "Bulk";
        public int MaxPacketSize { get; set; } = 64;
    }

    public sealed class ThermalPrinterFacts
    {
        public bool HasPaper { get; set; } = true;
    }

    static readonly JsonSerializerOptions json = new() { WriteIndented = true };

    /// <summary>The device's storage: device.json, preferences.json, the app's files folder and capture/.</summary>
    public static string DataFolder { get; private set; }

    public static Facts Info { get; private set; }

    /// <summary>
    /// Opens the device whose state lives in <paramref name="dataFolder"/>, creating device.json on first
    /// use, and gives the app the device's locale as its culture. The app's files folder
    /// (LocalApplicationData) moves into the data folder, as on Android it is the app's private files folder.
    /// </summary>
    public static void Open(string dataFolder)
    {
        DataFolder = Path.GetFullPath(dataFolder);
        Directory.CreateDirectory(DataFolder);
        var file = Path.Combine(DataFolder, "device.json");
        Info = File.Exists(file) ? JsonSerializer.Deserialize<Facts>(File.ReadAllText(file)) : new Facts();
        if (string.IsNullOrEmpty(Info.AndroidId))
        {
            Info.AndroidId = Convert.ToHexString(Guid.NewGuid().ToByteArray(), 0, 8).ToLowerInvariant();
            Save();
        }
        var culture = new CultureInfo(Info.Locale);
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
        var files = Path.Combine(DataFolder, "files");
        Directory.CreateDirectory(files);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", files);
    }

    /// <summary>Writes the device facts back to device.json (after the user changed a setting or a permission).</summary>
    internal static void Save()
    {
        lock (json)
            File.WriteAllText(Path.Combine(DataFolder, "device.json"), JsonSerializer.Serialize(Info, json));
    }

    /// <summary>The capture file a peripheral writes what it receives to: capture/<paramref name="name"/>.bin.</summary>
    public static string CaptureFile(string name)
    {
        var folder = Path.Combine(DataFolder, "capture");
        Directory.CreateDirectory(folder);
        var safe = string.Concat(name.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '.' ? c : '_'));
        return Path.Combine(folder, safe + ".bin");
    }

    /// <summary>Appends what a peripheral received to its capture file.</summary>
    internal static void Capture(string name, ReadOnlySpan<byte> data)
    {
        using var file = new FileStream(CaptureFile(name), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        file.Write(data);
    }
}

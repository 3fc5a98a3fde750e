// Stands in for the Android device itself: its data folder and the device facts Android reports
// (model, manufacturer, name, OS version, Android id), kept in device.json inside that folder.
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
        public string AndroidId { get; set; }
    }

    static readonly JsonSerializerOptions json = new() { WriteIndented = true };

    /// <summary>The device's storage: device.json, preferences.json and the app's files folder.</summary>
    public static string DataFolder { get; private set; }

    public static Facts Info { get; private set; }

    /// <summary>
    /// Opens the device whose state lives in <paramref name="dataFolder"/>, creating device.json on first
    /// use. The app's files folder (LocalApplicationData) moves into the data folder, as on Android it is
    /// the app's private files folder.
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
            File.WriteAllText(file, JsonSerializer.Serialize(Info, json));
        }
        var files = Path.Combine(DataFolder, "files");
        Directory.CreateDirectory(files);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", files);
    }
}

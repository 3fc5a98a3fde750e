using System.Text.Json;
using Android.Launcher;
using Android.StandIn;

namespace LanvaVel.Tests;

/// <summary>
/// Starts the app on a fresh device whose device.json the test describes first; with a <paramref name="server"/>
/// the device starts set up for it (the setting the setup wizard keeps), so it opens on the login page.
/// </summary>
static class Device
{
    public static AndroidSystem Start(Action<AndroidDevice.Facts> describe, string server = null)
    {
        var folder = Directory.CreateTempSubdirectory("lanvavel-").FullName;
        var facts = new AndroidDevice.Facts();
        describe(facts);
        File.WriteAllText(Path.Combine(folder, "device.json"), JsonSerializer.Serialize(facts));
        if (server != null)
            File.WriteAllText(Path.Combine(folder, "preferences.json"), JsonSerializer.Serialize(new Dictionary<string, Dictionary<string, string>> { [""] = new() { ["server_key"] = server } }));
        return AndroidSystem.Start(folder);
    }

    /// <summary>The file holds <paramref name="content"/>; not while another thread still writes it.</summary>
    public static bool HasFile(string path, byte[] content)
    {
        try { return File.ReadAllBytes(path).SequenceEqual(content); }
        catch (IOException) { return false; }
    }

    /// <summary>Waits (bounded) until <paramref name="done"/> holds, as activities start after the call that started them.</summary>
    public static void WaitFor(Func<bool> done)
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        while (!done() && DateTime.UtcNow < until)
            Thread.Sleep(20);
        Assert.True(done());
    }
}

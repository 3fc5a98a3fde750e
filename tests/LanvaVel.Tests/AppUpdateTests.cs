/*
 * Checks that an APK written into the update service's download folder ends up, with the same
 * bytes, in the installer folder on a device that allows package installs.
 */
using Android.StandIn;
using LanvaVel.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace LanvaVel.Tests;

/// <summary>App update (J24): the downloaded package is handed to the system's package installer.</summary>
public class AppUpdateTests
{
    [Fact]
    public void DownloadedPackage_IsHandedToTheInstaller()
    {
        Device.Start(d => d.CanRequestPackageInstalls = true);
        var update = IPlatformApplication.Current.Services.GetRequiredService<IAppUpdateService>();
        var apk = Path.Combine(update.GetDownloadFolder(), "LanvaVelX.apk");
        // Random bytes make a match on the staged file prove that it came from this download.
        var content = Guid.NewGuid().ToByteArray();
        File.WriteAllBytes(apk, content);

        update.ExecuteFile(apk);

        var staged = Path.Combine(AndroidDevice.DataFolder, "installer", "LanvaVelX.apk");
        // ExecuteFile may return before the file is staged, so the check polls until the bytes
        // match.
        Device.WaitFor(() => Device.HasFile(staged, content));
    }
}

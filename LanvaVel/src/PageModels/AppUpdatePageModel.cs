/*
 * Drives the app's self-update screen. CheckAsync asks the server proxy for the latest published
 * mobile version and compares it with the installed version. When the server version is newer,
 * UpdateAsync downloads the package in chunks to a local file and hands it to the update service
 * to run. State carries a string status for the view, while IsBusy, IsDownloading, DownloadPercent
 * and TotalDownloadedBytes report progress. Each appearance of the view starts a fresh check,
 * which can run straight into the download.
 */
using CommunityToolkit.Mvvm.Input;
using FreshMvvm.Maui;
using LanvaVel.Helpers;
using FenteTia.Proxy;
using Microsoft.Maui.ApplicationModel;

namespace LanvaVel.PageModels;

public partial class AppUpdatePageModel : FreshBasePageModel
{
    #region ctor
    /// <summary>
    /// The service supplies the download folder and runs the downloaded file; UpdateAsync uses it.
    /// </summary>
    public AppUpdatePageModel(IAppUpdateService appUpdateService)
    {
        this.appUpdateService = appUpdateService;
    }
    #endregion

    #region COMMANDS

    [RelayCommand]
    public async Task CheckAsync()
    {
        // IsBusy covers the whole check and is cleared in the finally block on every path,
        // including the early return.
        IsBusy = true;
        State = "CheckingUpdates";
        // The explicit raise forces a notification even when State already holds this value,
        // because the setter raises only on change.
        RaisePropertyChanged(nameof(State));
        try
        {
            if (App.Model.Proxy == null)
            {
                await DisplayAlert(string.Empty, "Συνδεθείτε πρώτα και προσπαθήστε ξανα", "ΟΚ");
                State = "FailedToCheck";
                return;
            }

            var last = await App.Model.Proxy.GetStatusAsync();
            LastUpdate = last.MobileXVersion;
            // A missing or unparsable version string counts as no update; for example, server
            // 1.4.2 against installed 1.4.0 counts as an update.
            if ((Version.TryParse(LastUpdate, out var lastVersion) &&
                 lastVersion > Microsoft.Maui.ApplicationModel.AppInfo.Version))
            {
                IsUpdateAvailable = true;
                State = "UpdateAvailable";
                RaisePropertyChanged(nameof(State));
                // Gives the view half a second to show the available state before the automatic
                // download starts.
                await Task.Delay(500);
                // AutoInstallIfNewerAvailable starts as true and nothing here changes it, so a
                // found update is downloaded at once.
                if (AutoInstallIfNewerAvailable)
                    await UpdateAsync();
            }
            else
                State = "NoUpdates";
        }
        catch (Exception e)
        {
            // Any exception from the proxy or from UpdateAsync marks the check as failed without
            // rethrowing.
            State = "FailedToCheck";
        }
        finally
        {
            IsBusy = false;
        }

        // Raised again so the final State reaches the view even when its text did not change; the
        // early return above skips this.
        RaisePropertyChanged(nameof(State));
    }

    [RelayCommand]
    public async Task UpdateAsync()
    {
        State = "Downloading";
        TotalDownloadedBytes = 0;
        // A size of zero or less skips the download and leaves only the closing State
        // notification.
        UpdateSize = await App.Model.Proxy.GetLastMobileXAndroidUpdateSizeAsync();
        if (UpdateSize > 0)
        {
            string file = appUpdateService.GetDownloadFolder();
            file = Path.Combine(file, "LanvaVelX.apk");
            // Any earlier package at the same path is removed before the new one is written.
            if (File.Exists(file))
                File.Delete(file);
            IsDownloading = true;

            using (var f = new FileStream(file, FileMode.Create))
            {
                // Each request asks for up to 100000 bytes starting at offset seed, and requests
                // repeat until seed reaches UpdateSize.
                int limit = 100000;
                long seed = 0;
                byte retry = 0;
                do
                {
                    retry = 0;
                    byte[] buff;
                    // A null chunk is retried once. The pre-increment makes retry 1 after the
                    // first failure, which allows a second call, and 2 after the second failure,
                    // which ends the loop.
                    do
                    {
                        buff = await App.Model.Proxy.GetLastMobileXAndroidUpdateAsync(seed, limit);
                    } while (buff == null && ++retry < 2);

                    // After two null replies the download is abandoned and the state is set to
                    // failed.
                    if (buff == null)
                    {
                        IsDownloading = false;
                        State = "FailedToCheck";
                        return;
                    }
                    await f.WriteAsync(buff, 0, buff.Length);
                    seed += buff.Length;

                    TotalDownloadedBytes = seed;
                    // This is a fraction from 0 to 1, not a percentage: 250000 of 1000000 bytes
                    // gives 0.25.
                    DownloadPercent = seed / (double)UpdateSize;
                } while (seed < UpdateSize);

                await f.FlushAsync();
            }

            try
            {
                // Errors from releasing the hardware id are swallowed, so the package is still
                // run.
                await App.Model.Proxy.ReleaseHardwareAsync(App.Model.HardwareId);
            }
            catch (Exception e)
            { /* ignore */ }
            appUpdateService?.ExecuteFile(file);
        }

        RaisePropertyChanged(nameof(State));
    }

    #endregion

    #region Properties
    public bool IsDownloading
    {
        get => this.isDownloading;
        set
        {
            if (this.isDownloading == value)
            {
                return;
            }

            this.isDownloading = value;
            this.RaisePropertyChanged(nameof(IsDownloading));
        }
    }

    public bool IsBusy
    {
        get => this.isBusy;
        set
        {
            if (this.isBusy == value)
            {
                return;
            }

            this.isBusy = value;
            this.RaisePropertyChanged(nameof(IsBusy));
        }
    }

    public double DownloadPercent
    {
        get => this.downloadPercent;
        internal set
        {
            if (this.downloadPercent == value)
            {
                return;
            }

            this.downloadPercent = value;
            this.RaisePropertyChanged(nameof(DownloadPercent));
        }
    }

    public string State
    {
        get => this.status;
        set
        {
            // The comparison is ordinal. Setting the same text again raises nothing, so the
            // commands raise State themselves where they need a refresh.
            if (string.Equals(this.status, value, StringComparison.Ordinal))
            {
                return;
            }

            this.status = value;
            this.RaisePropertyChanged(nameof(State));
        }
    }

    public string LastUpdate
    {
        get => this.lastUpdate;
        set
        {
            if (string.Equals(this.lastUpdate, value, StringComparison.Ordinal))
            {
                return;
            }

            this.lastUpdate = value;
            this.RaisePropertyChanged(nameof(LastUpdate));
        }
    }

    public bool IsUpdateAvailable
    {
        get => this.isUpdateAvailable;
        set
        {
            if (this.isUpdateAvailable == value)
            {
                return;
            }

            this.isUpdateAvailable = value;
            this.RaisePropertyChanged(nameof(IsUpdateAvailable));
        }
    }

    public long UpdateSize
    {
        get => this.updateSize;
        set
        {
            if (this.updateSize == value)
            {
                return;
            }

            this.updateSize = value;
            this.RaisePropertyChanged(nameof(UpdateSize));
        }
    }

    public long TotalDownloadedBytes
    {
        get => this.totalDownloadedBytes;
        set
        {
            if (this.totalDownloadedBytes == value)
            {
                return;
            }

            this.totalDownloadedBytes = value;
            this.RaisePropertyChanged(nameof(TotalDownloadedBytes));
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Runs a new update check, and possibly the download, each time the view appears.
    /// </summary>
    protected override async void ViewIsAppearing()
    {
        await CheckAsync();
    }
    #endregion

    #region Fields

    private readonly IAppUpdateService appUpdateService;
    private bool isDownloading;
    private bool isBusy;
    private double downloadPercent;
    /// <summary>
    /// The view starts in the checking state before CheckAsync has run.
    /// </summary>
    private string status = "CheckingUpdates";
    private string lastUpdate;
    private bool isUpdateAvailable;
    private bool AutoInstallIfNewerAvailable = true;
    private long updateSize;
    private long totalDownloadedBytes;

    #endregion
}

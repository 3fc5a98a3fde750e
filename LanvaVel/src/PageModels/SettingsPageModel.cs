using Android.Content;
using CommunityToolkit.Mvvm.Input;
using LanvaVel.Services;
using PrisaRix.Hardware;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using PrisaRix.Hardware.BluetoothPrinter;

namespace LanvaVel.PageModels
{
    /// <summary>
    /// Page model for the Settings page.
    /// </summary>
    internal partial class SettingsPageModel : FreshMvvm.Maui.FreshBasePageModel
    {
        private PaymentGateway selectedAppToAppGateway = default!;
        private string oldServerUrl;
        public string oldLocalPrinter;
        public const string EMBEDEDDED_PRINTER = "embedded";
        /// <summary>
        /// Gets or sets the <see cref="Settings"/> for this instance.
        /// </summary>
        public Settings Settings
        {
            get { return App.Model.AppSettings; }
            set
            {
                // Raising these dependent names lets the bindings refresh the values derived from
                // the replaced settings object.
                if (Equals(Settings, value))
                    return;
                App.Model.AppSettings = value;
                RaisePropertyChanged(nameof(IsAutoRotate));
                RaisePropertyChanged(nameof(ViewModeSelection));
                RaisePropertyChanged(nameof(OrientationSelection));
                RaisePropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is automatic rotate.
        /// </summary>
        public bool IsAutoRotate => Settings.OrientationSetting == 2;
        /// <summary>
        /// Gets a value indicating whether SubscriptionType is cloud.
        /// </summary>
        public bool IsCloud => App.Model.AppSettings.ServerSetting == "cloud";
        /// <summary>
        /// Get the application version
        /// </summary>
        public string ApplicationVersion => AppInfo.Version.ToString();
        /// <summary>
        /// Gets or sets the available payment gateways.
        /// </summary>
        public PaymentGateway[] AppToAppGateways
        {
            get => appToAppGateways;
            set
            {
                if (Equals(appToAppGateways, value))
                    return;
                appToAppGateways = value;
                RaisePropertyChanged(nameof(AppToAppGateways));
            }
        }
        /// <summary>
        /// The entry with an empty code stands for "no payment app"; choosing it clears the stored
        /// terminal id. The last flag marks gateways that need a terminal id.
        /// </summary>
        PaymentGateway[] appToAppGateways = new PaymentGateway[] {
            new PaymentGateway("-","",false),
            new PaymentGateway("Viva","viva",false),
            new PaymentGateway("Viva (Greek A1155)","viva1155",true),
            new PaymentGateway("NBG (Greek A1155)","nbg1155",true),
        };

        /// <summary>
        /// The selected Payment gateway.
        /// </summary>
        public PaymentGateway SelectedAppToAppGateway
        {
            get => selectedAppToAppGateway;
            set
            {
                // Record equality compares Name, Code and RequiresTerminalId, so an equal entry
                // from a different array still counts as unchanged.
                if (selectedAppToAppGateway == value)
                    return;
                selectedAppToAppGateway = value;
                Settings.PaymentApp = value.Code;
                // Clearing the terminal id whenever no payment app is chosen keeps a stale id from
                // staying in the settings.
                if (value.Code == string.Empty)
                    Settings.PaymentAppTerminalId = string.Empty;
                RaisePropertyChanged(nameof(SelectedAppToAppGateway));
            }
        }

        public SettingsPageModel() 
        {
            // The server and local printer values are captured when the page model is created,
            // giving a baseline to compare later edits against.
            oldServerUrl = Settings.ServerSetting;
            oldLocalPrinter = Settings.LocalPrinterSetting;
            // If the stored PaymentApp matches no entry, FirstOrDefault yields null, and the
            // setter then dereferences value.Code, which throws.
            SelectedAppToAppGateway = AppToAppGateways.Where(x => x.Code == Settings.PaymentApp).FirstOrDefault();
        }

        /// <inheritdoc/>
        protected override void ViewIsAppearing()
        {
            // View mode is re-read on every appearance because another page can change
            // Settings.ViewModeSetting while this one is hidden.
            RaisePropertyChanged(nameof(ViewModeSelection));
        }

        /// <inheritdoc/>
        public override void ReverseInit(object returnedData)
        {
            if (returnedData != null)
            {
                // The server search page returns the chosen server as its returned data; null
                // means the user left without choosing.
                App.Model.AppSettings.ServerSetting = returnedData.ToString()!;
            }
        }

        [RelayCommand]
        public async Task SearchServerAsync()
        {
            await PushPageModel<ServerSearchPageModel>(null, true);
        }

        /// <summary>
        /// Gets the available view modes.
        /// </summary>
        public string[] ViewModes => [L10n.Localize("Settings_SimpleModeView"), "Tablet", "Desktop"];

        /// <summary>
        /// Gets the available orientations.
        /// </summary>
        public string[] Orientation => [L10n.Localize("Horizontal"), L10n.Localize("Vertical"), "Auto"];


        /// <summary>
        /// Gets or sets the view mode selection.
        /// </summary>
        public int ViewModeSelection
        {
            get { return Settings.ViewModeSetting; }
            set
            {
                if (ViewModeSelection == value)
                    return;
                Settings.ViewModeSetting = value;
                RaisePropertyChanged(nameof(ViewModeSelection));
            }
        }

        /// <summary>
        /// Gets or sets the orientation selection.
        /// </summary>
        public int OrientationSelection
        {
            get { return Settings.OrientationSetting; }
            set
            {
                if (OrientationSelection == value)
                    return;
                Settings.OrientationSetting = value;
                // IsAutoRotate is raised before the device orientation is applied, so bound
                // controls update even if applying it is slow.
                RaisePropertyChanged(nameof(IsAutoRotate));
                LanvaVel.Helpers.DeviceHelper.SetDeviceOrientation(value);
                RaisePropertyChanged(nameof(OrientationSelection));
            }
        }

        [RelayCommand]
        public void ScanApiKeyQR(object? obj)
        {

        }

        [RelayCommand]
        public async Task CheckUpdateAsync()
        {
            await PushPageModel<AppUpdatePageModel>(null, true);
        }

        /// <inheritdoc/>
        public void RaisePropertyChanged(string propertyName)
            => base.RaisePropertyChanged(propertyName);

        public bool HasEmbeddedPrinter
        {
            get
            {
                // The manufacturer check is case-sensitive, so "Telpo" and "telpo" are listed
                // separately for different models.
                if (DeviceInfo.Model.StartsWith("M1") && DeviceInfo.Manufacturer == "Telpo"
                    ||
                    DeviceInfo.Model == "K20" && DeviceInfo.Manufacturer == "telpo"
                    ||
                    DeviceInfo.Model == "M8" && DeviceInfo.Manufacturer == "QUALCOMM"
                    ||
                    DeviceInfo.Model == "rk3568_r" && DeviceInfo.Manufacturer == "rockchip"
                    ||
                    DeviceInfo.Model == "K8" && DeviceInfo.Manufacturer == "rockchip"
                    )
                    return true;
                else
                    return false;
            }
        }

        [RelayCommand]
        private async Task SelectLocalPrinterAsync()
        {
            // When the embedded printer is selected, this command only sends a test print and does
            // not open the Bluetooth picker.
            if (Settings.LocalPrinterSetting == EMBEDEDDED_PRINTER)
            {
                Helpers.CloudPrintHelper.PrintText("Test print");
                return;
            }
            // The token cancels after 3000 ms, which bounds how long the lookup may take before
            // the picker opens.
            List<BluetoothDevice> devices = await GetConnectedDevicesAsync(new CancellationTokenSource(3000).Token);
            var result = await DisplayActionSheet("Επιλέξτε μια συνδεμένη συσκευή", "Cancel", "OK", devices.Select(x => x.Name).ToArray());
            string userSelection = result;
            // Only an explicit "Cancel" is skipped here; other non-device results find no match
            // below and leave the setting unchanged.
            if (userSelection != "Cancel")
            {
                // Devices are matched by name, so if two paired devices share a name, the first
                // one listed wins.
                var device = devices.Where(x => x.Name == userSelection).FirstOrDefault();
                if (device != null)
                {
                    Settings.LocalPrinterSetting = device.Mac;
                    RaisePropertyChanged(nameof(Settings));
                }
            }
        }

        /// <summary>
        /// Gets the bonded/paired Bluetooth devices that have an address and report service UUIDs.
        /// </summary>
        public async Task<List<BluetoothDevice>> GetConnectedDevicesAsync(CancellationToken cancellation)
        {
#if ANDROID
            // MAUI implements runtime permissions only in its platform builds.
            var status = await Permissions.CheckStatusAsync<Permissions.Bluetooth>();
#endif

            List<BluetoothDevice> paired = new();

            // The BluetoothManager wrapper is disposed after use; the device list is copied into
            // plain objects first, so it survives that.
            using (Android.Bluetooth.BluetoothManager? btAdapterManager = Android.App.Application.Context.GetSystemService(Context.BluetoothService) as Android.Bluetooth.BluetoothManager)
            {
                if (btAdapterManager?.Adapter?.BondedDevices is not null)
                {
                    // A missing UUID string becomes Guid.Empty, so the device still counts as
                    // having UUIDs and passes the filter below.
                    var allBonded = btAdapterManager.Adapter.BondedDevices
                        .Select(x => new BluetoothDevice()
                        {
                            Mac = x.Address ?? "",
                            Name = x.Name ?? "",
                            UUIDs = x.GetUuids()?.Select(u => Guid.Parse(u.Uuid?.ToString() ?? Guid.Empty.ToString())).ToArray() ?? new Guid[] { },
                        })
                        .Where(x => (x.Mac.Length > 0) &&
                               (x.UUIDs.Length != 0))
                        .ToList();
                    paired.AddRange(allBonded);
                }

                return paired;
            }
        }
        public record PaymentGateway(string Name, string Code, bool RequiresTerminalId);
    }
}

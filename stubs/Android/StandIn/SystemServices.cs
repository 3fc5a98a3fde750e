// Stands in for Android's system services as Context.GetSystemService returns them.
using Android.Bluetooth;
using Android.Content;
using Android.Hardware.Usb;
using Android.Media;

namespace Android.StandIn;

/// <summary>
/// Gives the thermal printer service only when device.json names a ThermalPrinter.
/// </summary>
static class SystemServices
{
    internal static Java.Lang.Object Get(string name) => name switch
    {
        Context.BluetoothService => new BluetoothManager(),
        Context.UsbService => new UsbManager(),
        Context.AudioService => new AudioManager(),
        Context.WifiService => new Android.Net.Wifi.WifiManager(),
        ThermalPrinterService.Name => AndroidDevice.Info.ThermalPrinter == null ? null : new ThermalPrinterService(),
        _ => null,
    };
}

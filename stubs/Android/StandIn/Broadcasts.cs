// Stands in for Android's broadcasts to registered receivers, and for unplugging a USB device, which
// Android announces with the USB_DEVICE_DETACHED broadcast.
using Android.Content;
using Android.Hardware.Usb;

namespace Android.StandIn;

public static class Broadcasts
{
    static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new();

    internal static void Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
    {
        lock (receivers)
            receivers.Add((context, receiver, filter));
    }

    internal static void Unregister(BroadcastReceiver receiver)
    {
        lock (receivers)
            if (receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                throw new ArgumentException($"Receiver not registered: {receiver}");
    }

    static void Send(Intent intent)
    {
        (Context Context, BroadcastReceiver Receiver, IntentFilter Filter)[] listening;
        lock (receivers)
            listening = receivers.Where(r => r.Filter.HasAction(intent.Action)).ToArray();
        foreach (var r in listening)
            r.Receiver.OnReceive(r.Context, intent);
    }

    /// <summary>Unplugs the USB device <paramref name="deviceName"/> and tells the receivers.</summary>
    public static void DetachUsbDevice(string deviceName)
    {
        var facts = AndroidDevice.Info.UsbDevices.Single(d => d.DeviceName == deviceName);
        AndroidDevice.Info.UsbDevices.Remove(facts);
        AndroidDevice.Save();
        Send(new Intent(UsbManager.ActionUsbDeviceDetached).PutExtra(UsbManager.ExtraDevice, new UsbDevice(facts)));
    }
}

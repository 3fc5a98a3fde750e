// Stands in for Android.Hardware.Usb (Mono.Android): the USB host service and the devices on the
// tablet's USB bus (device.json's UsbDevices). Bulk transfers to an OUT endpoint are what the device
// receives, appended to capture/usb-<device name>.bin.
namespace Android.Hardware.Usb;

public enum UsbClass
{
    Audio = 1,
    Printer = 7,
}

public enum UsbAddressing
{
    Out = 0,
    XferBulk = 2,
    XferInterrupt = 3,
    In = 128,
}

public sealed class UsbManager : Java.Lang.Object
{
    public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
    public const string ExtraDevice = "device";

    public IDictionary<string, UsbDevice> DeviceList =>
        StandIn.AndroidDevice.Info.UsbDevices.ToDictionary(d => d.DeviceName, d => new UsbDevice(d));

    public bool HasPermission(UsbDevice device) => device.Facts.Permission;

    /// <summary>Opens the device for I/O; null when it is gone from the bus or the app may not use it.</summary>
    public UsbDeviceConnection OpenDevice(UsbDevice device) =>
        device.Facts.Permission && StandIn.AndroidDevice.Info.UsbDevices.Any(d => d.DeviceName == device.DeviceName)
            ? new UsbDeviceConnection(device) : null;
}

public sealed class UsbDevice : Java.Lang.Object
{
    internal UsbDevice(StandIn.AndroidDevice.UsbPeer facts) => Facts = facts;

    internal StandIn.AndroidDevice.UsbPeer Facts { get; }

    public string DeviceName => Facts.DeviceName;
    public int VendorId => Facts.VendorId;
    public int ProductId => Facts.ProductId;
    public string ManufacturerName => Facts.ManufacturerName;
    public int InterfaceCount => Facts.Interfaces.Count;

    public UsbInterface GetInterface(int index) => new(Facts.Interfaces[index]);
}

public sealed class UsbInterface : Java.Lang.Object
{
    readonly StandIn.AndroidDevice.UsbInterfaceFacts facts;

    internal UsbInterface(StandIn.AndroidDevice.UsbInterfaceFacts facts) => this.facts = facts;

    public UsbClass InterfaceClass => (UsbClass)facts.Class;
    public UsbClass InterfaceSubclass => (UsbClass)facts.Subclass;
    public int EndpointCount => facts.Endpoints.Count;

    public UsbEndpoint GetEndpoint(int index) => new(facts.Endpoints[index]);
}

public sealed class UsbEndpoint : Java.Lang.Object
{
    readonly StandIn.AndroidDevice.UsbEndpointFacts facts;

    internal UsbEndpoint(StandIn.AndroidDevice.UsbEndpointFacts facts) => this.facts = facts;

    public UsbAddressing Direction => facts.Direction == "In" ? UsbAddressing.In : UsbAddressing.Out;

    public UsbAddressing Type => facts.Type switch
    {
        "Bulk" => UsbAddressing.XferBulk,
        "Interrupt" => UsbAddressing.XferInterrupt,
        _ => (UsbAddressing)(-1),
    };

    public int MaxPacketSize => facts.MaxPacketSize;
}

public sealed class UsbDeviceConnection : Java.Lang.Object
{
    readonly UsbDevice device;
    bool claimed;
    bool open = true;

    internal UsbDeviceConnection(UsbDevice device) => this.device = device;

    public bool ClaimInterface(UsbInterface usbInterface, bool force) => claimed = open;

    /// <summary>Sends <paramref name="length"/> bytes to an OUT endpoint; the bytes sent, or -1 on failure.</summary>
    public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout)
    {
        if (!open || !claimed || endpoint.Direction != UsbAddressing.Out
            || !StandIn.AndroidDevice.Info.UsbDevices.Any(d => d.DeviceName == device.DeviceName))
            return -1;
        StandIn.AndroidDevice.Capture("usb-" + device.DeviceName, buffer.AsSpan(0, length));
        return length;
    }

    public void Close() => open = false;
}

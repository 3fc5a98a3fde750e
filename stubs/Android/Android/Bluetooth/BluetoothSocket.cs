// Stands in for Android.Bluetooth.BluetoothSocket (Mono.Android): an RFCOMM connection to a bonded
// device's service. Connecting succeeds when the device offers that service; what is written to the
// output stream is what the device receives, appended to capture/bluetooth-<address>.bin.
namespace Android.Bluetooth;

public sealed class BluetoothSocket : Java.Lang.Object
{
    readonly StandIn.AndroidDevice.BluetoothPeer peer;
    readonly Java.Util.UUID uuid;
    Stream output;

    internal BluetoothSocket(StandIn.AndroidDevice.BluetoothPeer peer, Java.Util.UUID uuid)
    {
        this.peer = peer;
        this.uuid = uuid;
    }

    public bool IsConnected => output != null;

    public Stream OutputStream => output;

    public Task ConnectAsync() => Task.Run(() =>
    {
        if (!peer.Uuids.Any(u => string.Equals(u, uuid.ToString(), StringComparison.OrdinalIgnoreCase)))
            throw new IOException("read failed, socket might closed or timeout, read ret: -1");
        output = new FileStream(StandIn.AndroidDevice.CaptureFile("bluetooth-" + peer.Address), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
    });

    public void Close()
    {
        output?.Dispose();
        output = null;
    }

    protected override void Dispose(bool disposing) => Close();
}

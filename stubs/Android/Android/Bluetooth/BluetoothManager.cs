// Stands in for Android.Bluetooth.BluetoothManager, BluetoothAdapter and BluetoothDevice (Mono.Android):
// the Bluetooth service and the devices bonded with the tablet (device.json's BondedBluetoothDevices).
using Android.OS;

namespace Android.Bluetooth;

public sealed class BluetoothManager : Java.Lang.Object
{
    public BluetoothAdapter Adapter { get; } = new();
}

public sealed class BluetoothAdapter : Java.Lang.Object
{
    public ICollection<BluetoothDevice> BondedDevices =>
        StandIn.AndroidDevice.Info.BondedBluetoothDevices.Select(p => new BluetoothDevice(p)).ToList();
}

public sealed class BluetoothDevice : Java.Lang.Object
{
    readonly StandIn.AndroidDevice.BluetoothPeer peer;

    internal BluetoothDevice(StandIn.AndroidDevice.BluetoothPeer peer) => this.peer = peer;

    public string Address => peer.Address;

    public string Name => peer.Name;

    /// <summary>The service UUIDs the device offered when it was bonded.</summary>
    public ParcelUuid[] GetUuids() => peer.Uuids.Select(u => new ParcelUuid(Java.Util.UUID.FromString(u))).ToArray();

    /// <summary>An RFCOMM socket to the device's service <paramref name="uuid"/>, not yet connected.</summary>
    public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new(peer, uuid);
}

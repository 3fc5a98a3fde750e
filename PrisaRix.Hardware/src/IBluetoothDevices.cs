/*
 * Declares two Bluetooth contracts: a raw device that connects by MAC address, service UUID and
 * timeout, then sends bytes and can be closed; and a search that returns found devices.
 */
using System.Net.Sockets;

namespace PrisaRix.Hardware;

public interface IBluetoothRawDevice : IDisposable
{
    Task ConnectAsync(string macaddress, Guid uuid, int timeout);
    Task SendAsync(byte[] buffer, CancellationToken cancellationToken);
    void Close();
    bool IsConnected();
}

public interface IBluetoothDeviceDiscovery
{
    Task<List<BluetoothDevice>> SearchAsync(CancellationToken cancellation);
}

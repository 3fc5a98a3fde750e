using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PrisaRix.Hardware.Bluetooth
{

    public class BluetoothRawDevice
    {
        private Android.Bluetooth.BluetoothSocket? socket = null;

        public void Close()
        {
            try
            {
                // Close is only called on a connected socket, but Dispose always runs; errors are
                // swallowed so Close never throws.
                if (socket?.IsConnected == true)
                {
                    socket.Close();
                }
                socket?.Dispose();
                socket = null;
            }
            catch (Exception)
            {

            }
        }

        public async Task ConnectAsync(string macaddress, Guid uuid, int timeout)
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
            {
#if ANDROID
                // MAUI implements runtime permissions only in its platform builds.
                var permissions = new Microsoft.Maui.ApplicationModel.Permissions.Bluetooth();
                var permissionStatus = await permissions.CheckStatusAsync ();
                if(permissionStatus != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                {
                    // The request result is ignored; without permission the bonded-device lookup
                    // below may fail or find nothing.
                    await permissions.RequestAsync ();
                }
#endif
            }
			// Reconnecting over a live socket is refused, but a disconnected leftover socket is
			// replaced without being disposed.
			if (socket != null && socket.IsConnected)
			{
				throw new Exception ("Socket already connected. Call Close() first");
			}
			var btMngr = global::Android.App.Application.Context.GetSystemService (global::Android.Content.Context.BluetoothService) as global::Android.Bluetooth.BluetoothManager;
			var device = btMngr?.Adapter?.BondedDevices?.Where (x => x.Address == macaddress).FirstOrDefault ();
            // An unknown or unbonded MAC address returns silently without a socket.
            if (device != null)
            {
                // The fixed UUID is used for every device; the uuid parameter is never read.
                socket = device.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
				
                if (socket != null)
                {
					try
					{

						// Task.WhenAny only stops waiting after the timeout; the pending connect
						// is not cancelled. Success is judged by IsConnected below, so
						// connectResult is not read.
						var connectResult = await Task.WhenAny (socket.ConnectAsync (), Task.Delay (timeout));
						// A timed-out or failed connect leaves socket null, and the method returns
						// without throwing, so callers must check IsConnected().
						if (!socket.IsConnected)
						{
							socket.Dispose ();
							socket = null;
						}
					}
					catch (Exception)
					{
						if (socket != null)
						{
							socket.Dispose ();
							socket = null;
						}
						throw;
					}
				}
                else
                {
                    throw new Exception("cannot connect");
                }
            }
        }

        public bool IsConnected()
        {
            return socket?.IsConnected == true;
        }

        public System.IO.Stream? GetOutputStream()
        {
            return socket?.OutputStream;
        }

        public async Task<bool> SendAsync(byte[] buffer, CancellationToken cancellationToken)
        {
            try
            {
                // With no open socket nothing is written and false is returned; write errors also
                // yield false.
                if (socket?.OutputStream!=null)
                {
                    await socket.OutputStream.WriteAsync(buffer, cancellationToken);
                    await socket.OutputStream.FlushAsync();
                    return true;
                }
            }
            catch(Exception)
            {

            }
            return false;
        }

        public void Dispose() => Close();
    }
}

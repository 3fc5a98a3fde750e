using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace PrisaRix.Hardware.BluetoothPrinter {
	[System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Tools.BootstrapTasks", "1.0.0.0")]
	public class Resource
#if ANDROID
		: global::_Microsoft.Android.Resource.Designer.Resource
#endif
	{
		public Resource ()
		{
		}
	}
}
namespace PrisaRix.Hardware.Bluetooth {
	public class BluetoothDiscovery : IBluetoothDeviceDiscovery {
		public Task<List<BluetoothDevice>> SearchAsync (CancellationToken cancellation)
		{
			var btMngr = global::Android.App.Application.Context.GetSystemService (global::Android.Content.Context.BluetoothService) as global::Android.Bluetooth.BluetoothManager;
			var list = btMngr?.Adapter?.BondedDevices?.Select (x => new BluetoothDevice {
				Mac = x.Address ?? "",
				Name = x.Name ?? "",
				UUIDs = x.GetUuids ()?.Select (u => Guid.Parse (u.Uuid?.ToString () ?? Guid.Empty.ToString ()))?.ToArray () ?? [],
			}).Where (x => x.Mac.Length > 0 && x.UUIDs.Length != 0).ToList () ?? [];
			return Task.FromResult (list);
		}
	}
}

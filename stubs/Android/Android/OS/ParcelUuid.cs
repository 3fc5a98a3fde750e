// Stands in for Android.OS.ParcelUuid (Mono.Android): a service UUID a Bluetooth device offers.
namespace Android.OS;

public sealed class ParcelUuid : Java.Lang.Object
{
    internal ParcelUuid(Java.Util.UUID uuid) => Uuid = uuid;

    public Java.Util.UUID Uuid { get; }
}

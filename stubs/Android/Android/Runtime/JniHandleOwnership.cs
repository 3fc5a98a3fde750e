// Stands in for Android.Runtime.JniHandleOwnership (Mono.Android): how a managed peer owns its Java handle.
namespace Android.Runtime;

public enum JniHandleOwnership
{
    DoNotTransfer = 0,
}

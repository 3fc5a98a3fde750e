namespace LanvaVel;

/// <summary>
/// Allows Xamarin's R.x to be defined globally.
/// </summary>
public class Resource
#if ANDROID
    : _Microsoft.Android.Resource.Designer.ResourceConstant
#endif
{
}

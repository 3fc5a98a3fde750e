namespace LanvaVel;

/// <summary>
/// Allows Xamarin's R.x to be defined globally.
/// </summary>
public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
{
}

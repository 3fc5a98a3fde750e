namespace LanvaVel;

/// <summary>
/// The app-wide state behind App.Model. It is created with new in the App constructor, so whatever it
/// needs from the container it takes from IPlatformApplication.Current.Services.
/// </summary>
public class AppModel
{
}

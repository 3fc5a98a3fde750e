// Stands in for Android.App.Activity and Result (Mono.Android): one screen with its window, the intent
// that started it, its lifecycle callbacks, activities it starts for a result, and permission requests.
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App;

public enum Result
{
    Canceled = 0,
    Ok = -1,
}

public class Activity : Android.Content.Context
{
    public Android.Views.Window Window { get; } = new();

    /// <summary>The intent that started this activity.</summary>
    public virtual Intent Intent { get; set; }

    public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

    public bool IsFinishing { get; private set; }

    /// <summary>The activity that started this one for a result, and its request code.</summary>
    internal (Activity To, int RequestCode) ResultTo { get; set; }
    Result resultCode = Result.Canceled;
    Intent resultData;

    protected internal virtual void OnCreate(Bundle savedInstanceState)
    {
    }

    protected internal virtual void OnResume()
    {
    }

    protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
    }

    public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
    {
    }

    public void StartActivityForResult(Intent intent, int requestCode) => StandIn.ActivityManager.Start(intent, this, requestCode);

    public void SetResult(Result resultCode, Intent data = null)
    {
        this.resultCode = resultCode;
        resultData = data;
    }

    /// <summary>Closes the activity; the one that started it for a result gets that result.</summary>
    public void Finish()
    {
        if (IsFinishing)
            return;
        IsFinishing = true;
        ResultTo.To?.OnActivityResult(ResultTo.RequestCode, resultCode, resultData);
    }

    /// <summary>Asks the user for runtime permissions; the answer arrives in OnRequestPermissionsResult.</summary>
    public void RequestPermissions(string[] permissions, int requestCode) => StandIn.ActivityManager.RequestPermissions(this, permissions, requestCode);
}

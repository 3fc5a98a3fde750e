// Stands in for Android.App.Application (Mono.Android): the process-wide application object.
using Android.Runtime;

namespace Android.App;

public class Application : Android.Content.Context
{
    /// <summary>The running application, as Android hands it to every component.</summary>
    public static Android.Content.Context Context { get; private set; }

    protected Application(IntPtr javaReference, JniHandleOwnership transfer)
    {
        Context = this;
    }

    public virtual void OnCreate()
    {
    }
}

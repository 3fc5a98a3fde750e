// Stands in for Android.Views.Window and WindowManagerFlags (Mono.Android): the activity's window and its flags.
namespace Android.Views;

[Flags]
public enum WindowManagerFlags
{
    Fullscreen = 0x400,
}

public class Window
{
    public WindowManagerFlags Flags { get; private set; }

    public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
}

// Plays Android's part in starting the app, and no more: it finds the application and the launcher
// activity as Android finds them in the manifest ([Application], [Activity(MainLauncher = true)]),
// constructs the application through its handle constructor, runs its OnCreate, then creates the
// activity and runs OnCreate and OnResume. Tests start the app through this class too.
using System.Reflection;
using System.Text;
using Android.App;
using Android.Runtime;
using Microsoft.Maui.Controls;

namespace Android.Launcher;

public sealed class AndroidSystem
{
    public Android.App.Application Application { get; private init; }
    public Activity Activity { get; private init; }

    /// <summary>Starts the app package <paramref name="appAssembly"/> on a device whose state lives in <paramref name="dataFolder"/>.</summary>
    public static AndroidSystem Start(string dataFolder, string appAssembly = "LanvaVel")
    {
        StandIn.AndroidDevice.Open(dataFolder);
        StandIn.Dialogs.Reset();
        var types = Assembly.Load(appAssembly).GetTypes();
        var appType = types.Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
        var activityType = types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        var instrumentation = new Instrumentation();

        var app = (Android.App.Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        instrumentation.CallApplicationOnCreate(app);

        var activity = (Activity)Activator.CreateInstance(activityType);
        instrumentation.CallActivityOnCreate(activity, null);
        instrumentation.CallActivityOnResume(activity);
        return new AndroidSystem { Application = app, Activity = activity };
    }

    /// <summary>The app's window: the one the activity created.</summary>
    public Microsoft.Maui.Controls.Window Window => Microsoft.Maui.Controls.Application.Current.Windows[0];

    /// <summary>The page on screen: the top of the modal stack, else the top of the navigation stack.</summary>
    public Page CurrentPage => ReadStacks(root =>
        root.Navigation.ModalStack.LastOrDefault() ?? root.Navigation.NavigationStack.LastOrDefault() ?? root);

    /// <summary>The pages of the window's navigation stack, bottom first.</summary>
    public IReadOnlyList<Page> NavigationStack => ReadStacks(root => root.Navigation.NavigationStack.ToList());

    /// <summary>
    /// Reads the window's page stacks. The app changes them from whichever thread its awaits resume on (the
    /// stand-in's looper runs work at once), so a read that meets a change halfway is read again.
    /// </summary>
    T ReadStacks<T>(Func<Page, T> read)
    {
        for (var tries = 1; ; tries++)
        {
            try
            {
                return read(Window.Page);
            }
            catch (Exception e) when (tries < 20 && e is InvalidOperationException or ArgumentException or NullReferenceException)
            {
                Thread.Sleep(5);
            }
        }
    }

    /// <summary>What the screen shows: the page's type, title, binding context, visible texts, toolbar and open dialogs.</summary>
    public string DescribeScreen()
    {
        var page = CurrentPage;
        var text = new StringBuilder();
        text.AppendLine($"Page: {page.GetType().FullName}");
        text.AppendLine($"Title: {page.Title}");
        text.AppendLine($"BindingContext: {page.BindingContext?.GetType().FullName ?? "(none)"}");
        text.AppendLine("Texts:");
        foreach (var line in VisibleTexts(page))
            text.AppendLine("  " + line);
        foreach (var item in page.ToolbarItems)
            text.AppendLine($"  Toolbar: {Shown(item.Text)}{(item.IsEnabled ? "" : " (disabled)")}");
        foreach (var dialog in StandIn.Dialogs.Showing)
            text.AppendLine($"Dialog: {dialog}");
        return text.ToString();
    }

    /// <summary>The texts of the visible elements under <paramref name="element"/>, in tree order.</summary>
    public static IEnumerable<string> VisibleTexts(Element element)
    {
        if (element is VisualElement { IsVisible: false })
            yield break;
        var own = element switch
        {
            Label l => $"Label: {Shown(l.Text ?? l.FormattedText?.ToString())}",
            Button b => $"Button: {Shown(b.Text)}",
            Entry e => $"Entry: {Shown(e.Text)} (placeholder: {Shown(e.Placeholder)})",
            Editor e => $"Editor: {Shown(e.Text)}",
            SearchBar s => $"SearchBar: {Shown(s.Text)} (placeholder: {Shown(s.Placeholder)})",
            _ => null,
        };
        if (own != null)
            yield return own;
        foreach (var child in ((Microsoft.Maui.IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            foreach (var line in VisibleTexts(child))
                yield return line;
    }

    /// <summary>Icon-font glyphs (private-use characters) are shown by their code.</summary>
    static string Shown(string s) => s == null ? "" :
        string.Concat(s.Select(c => c >= '\uE000' && c <= '\uF8FF' ? $"\\u{(int)c:X4}" : c.ToString()));
}

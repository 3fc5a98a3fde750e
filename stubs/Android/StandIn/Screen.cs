// Stands in for the Android views behind the app's window and pages (MAUI's Android window, page and
// navigation handlers): they hold no drawing, but they make pages "on screen" as Android does: the
// window gets its alert service (Dialogs), pushes and pops on a NavigationPage complete, the pages
// get Appearing and can show dialogs, and the page on top is laid out at the device's screen size.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;

namespace Android.StandIn;

public static class Screen
{
    /// <summary>Gives the window its stand-in handler; its pages get theirs as they are shown.</summary>
    public static void Show(IWindow window, IServiceProvider services)
    {
        var context = new MauiContext(new ScreenServices(services));
        var handler = new WindowHandler();
        handler.SetMauiContext(context);
        window.Handler = handler;
    }

    /// <summary>
    /// Lays the page on screen out at the screen's size, as Android's view tree does when it is shown:
    /// each view measured and arranged, each layout arranging its children in turn. Here no UI thread
    /// keeps the page model's loading apart from the layout: a pass that meets a list the model is
    /// filling (a collection changed while enumerated) runs again.
    /// </summary>
    static void LayOut(Page page)
    {
        if (page is NavigationPage navigation)
            page = navigation.CurrentPage;
        for (var tries = 1; page != null; tries++)
        {
            try
            {
                LayOut(page, new Rect(0, 0, AndroidDevice.Info.ScreenWidth, AndroidDevice.Info.ScreenHeight));
                return;
            }
            catch (InvalidOperationException) when (tries < 10)
            {
                Thread.Sleep(20);
            }
        }
    }

    static void LayOut(IView view, Rect bounds)
    {
        if (view.Visibility == Visibility.Collapsed)
            return;
        view.Measure(bounds.Width, bounds.Height);
        view.Arrange(bounds);
        if (view is ICrossPlatformLayout layout)
        {
            layout.CrossPlatformMeasure(bounds.Width, bounds.Height);
            layout.CrossPlatformArrange(new Rect(Point.Zero, bounds.Size));
        }
        foreach (var child in ((IVisualTreeElement)view).GetVisualChildren().OfType<IView>())
            LayOut(child, child.Frame);
    }

    static void Attach(Page page, IMauiContext context)
    {
        if (page == null || page.Handler != null)
            return;
        var handler = new PageHandler();
        handler.SetMauiContext(context);
        page.Handler = handler;
        if (page is NavigationPage navigation)
            Attach(navigation.CurrentPage, context);
    }

    sealed class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>
    {
        [nameof(IWindow.Content)] = (h, w) =>
        {
            Attach(w.Content as Page, h.MauiContext);
            LayOut(w.Content as Page);
        },
    })
    {
        protected override object CreatePlatformElement() => new object();
    }

    sealed class PageHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, PageHandler>(), CommandMappers())
    {
        static CommandMapper<IView, PageHandler> CommandMappers() => new()
        {
            [nameof(IStackNavigation.RequestNavigation)] = (h, view, request) =>
            {
                var stack = ((NavigationRequest)request).NavigationStack;
                if (stack.LastOrDefault() is Page top)
                    Attach(top, h.MauiContext);
                ((IStackNavigation)view).NavigationFinished(stack);
                LayOut(stack.LastOrDefault() as Page);
            },
        };

        protected override object CreatePlatformView() => new object();
    }

    /// <summary>The app's services plus the dialogs MAUI looks up by key for a window's alerts.</summary>
    sealed class ScreenServices(IServiceProvider app) : IServiceProvider, IKeyedServiceProvider
    {
        public object GetService(Type serviceType) => app.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)Dialogs.Alert,
            "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)Dialogs.ActionSheet,
            "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)Dialogs.Prompt,
            _ => (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
        };

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}.");
    }
}

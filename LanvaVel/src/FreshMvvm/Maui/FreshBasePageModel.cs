/*
 * Pairs page models with MAUI pages by name, resolves both from the app's dependency-injection
 * container, and drives navigation through the page a model is bound to. Each model keeps weak
 * references to its page and to the model that pushed it. Most dialog and navigation helpers throw
 * InvalidOperationException when that page is unset or collected. A push finds and resolves the
 * page, reuses or resolves its model, wires both references, runs Init, binds the model, fires the
 * lifecycle hooks and then pushes. A pop hands returned data back to the previous model through
 * ReverseInit.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Timers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using Timer = System.Timers.Timer;

namespace FreshMvvm.Maui;

public class FreshBasePageModel:INotifyPropertyChanged
{
    /// <summary>
    /// Static, so every model shares it: it maps a derived page name to its Type so reflection runs
    /// once per name.
    /// </summary>
    static Dictionary<string, Type> cachedPageNameToPageModelType = new Dictionary<string, Type>();
    /// <summary>
    /// Weak references let the page and the previous model be collected, after which TryGetTarget
    /// fails and the helpers below throw or do nothing.
    /// </summary>
    internal WeakReference<Page> _page;
    internal WeakReference<FreshBasePageModel> _prevPageModelRef;

    public event PropertyChangedEventHandler PropertyChanged;
    private string name = "a";

    public FreshBasePageModel()
    {
        name = new Random().Next().ToString();
    }
    /// <summary>
    /// Runs after the page and previous-model references and any query attributes are set, but
    /// before the model becomes the page's BindingContext.
    /// </summary>
    public virtual void Init(object initData)
    {

    }

    protected virtual void ViewIsAppearing()
    {
     
    }

    protected virtual void ViewIsDisappearing()
    {
     
    }

    /// <summary>
    /// Called on the lower model when the page above pops with non-null data; PopToRoot calls it
    /// with null.
    /// </summary>
    public virtual void ReverseInit(object returnedData)
    {

    }

    public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Stores the value and raises PropertyChanged when it differs from the field; returns whether it did.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        // With the default comparer, reference types without an Equals override compare by
        // reference, so a new but equal-looking object still raises.
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        field = value;
        RaisePropertyChanged(propertyName);
        return true;
    }

    protected async Task DisplayAlert(string title, string message, string cancel)
    {
        if (_page?.TryGetTarget(out var p)==true) await p.DisplayAlert(title, message, cancel);
        else throw new InvalidOperationException("Page is not available");
    }
    protected async Task<bool> DisplayAlert(string title, string message,string ok, string cancel )
    {
        // Returns true when the ok button is chosen and false for cancel.
        if (_page?.TryGetTarget(out var p) == true) 
            return await  p.DisplayAlert(title, message,ok, cancel);
        throw new InvalidOperationException("Page is not available");
    }

    public Task PushPageModel<T>(object initData = null, bool animate=true) where T : FreshBasePageModel
    {
        try
        {
            // Forwards with null parameters, so ApplyQueryAttributes is never reached from this
            // overload.
            return PushPageModel<T>(null, initData, animate);
        }
        catch (Exception e)
        {
            return Task.CompletedTask;
        }
    }
    static Type GetPageTypeFromPageModel<T>() where T : FreshBasePageModel
    {
        // For example, FirstPageModel becomes FirstPage; Replace changes every occurrence of
        // PageModel in the name.
        var pageTypeName = typeof(T).Name.Replace("PageModel", "Page");
        if (cachedPageNameToPageModelType.TryGetValue(pageTypeName, out var type))
        {
            return type;
        }

        // The namespace-qualified lookup is tried first; if it fails, the executing assembly is
        // scanned by simple name and the first match wins. When neither finds a type, a plain
        // Exception is thrown.
        var pageType = Type.GetType("LanvaVel.Pages." + pageTypeName);
        if (pageType == null)
        {
            pageType = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(t => t.Name == pageTypeName);

            if ( pageType!= null)
            {
                cachedPageNameToPageModelType[pageTypeName] = pageType;
                return pageType;
            }
            
            throw new Exception("Page not found");
        }
        
        cachedPageNameToPageModelType[pageTypeName] = pageType;
        return pageType;
    }

    public async Task PushPageModel<T>(IDictionary<string, object>? parameters, object? initData = null, bool animate = true) where T : FreshBasePageModel
    {
        var pageType = GetPageTypeFromPageModel<T>();
        // The page type must be registered in the container, otherwise GetRequiredService throws.
        var page = (Page) IPlatformApplication.Current.Services.GetRequiredService(pageType);
        FreshBasePageModel model;

        // A BindingContext already set on the resolved page is reused as the model; otherwise T
        // comes from the container.
        if (page.BindingContext == null)
        {
            model = IPlatformApplication.Current.Services.GetRequiredService<T>();
        }
        else
        {
            model = (FreshBasePageModel) page.BindingContext;
        }

        model._page = new WeakReference<Page>(page);
        // Records the pushing model so PopPageModel can call ReverseInit and ViewIsAppearing on it
        // later.
        model._prevPageModelRef = new WeakReference<FreshBasePageModel>(this);

        if (parameters?.Any() == true)
        {
            (model as IQueryAttributable)?.ApplyQueryAttributes(parameters);
        }


        model.Init(initData);
        // Assigned only when different, so a reused model is not rebound.
        if (page.BindingContext != model)
            page.BindingContext = model;

        // Both hooks fire before the push completes, first on the current model and then on the
        // new one.
        ViewIsDisappearing();
        model.ViewIsAppearing();

        // The push goes through the current model's page navigation, not through the new page.
        if (_page?.TryGetTarget(out var p) == true)
        {
            await p.Navigation.PushAsync(page,animate);
        }
        else throw new InvalidOperationException("Page is not available");
    }

    protected async Task PopPageModel(object data = null, bool animate = true, bool modal = false)
    {
        ViewIsDisappearing();

        if (_page?.TryGetTarget(out var p) == true)
        {
            await p.Navigation.PopAsync(animate);
            // Without data, ReverseInit is skipped, but the previous model still gets
            // ViewIsAppearing.
            if (_prevPageModelRef?.TryGetTarget(out var prevPageModel) == true)
            {
                if (data != null)
                {
                    prevPageModel.ReverseInit(data);
                }

                prevPageModel.ViewIsAppearing();
            }
        }
        else throw new InvalidOperationException("Page is not available");
    }

    protected async Task PopToRoot(bool animate = false)
    {
        ViewIsDisappearing();

        if (_page?.TryGetTarget(out var p) == true)
        {
            await p.Navigation.PopToRootAsync(animate);

            // The root is read from Application.Current.MainPage's stack; after PopToRootAsync its
            // last entry is the root page.
            var page = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
            if (page != null)
            {
                var pageModel = page.BindingContext as FreshBasePageModel;

                if (pageModel != null)
                {
                    pageModel.ReverseInit(null);
                    pageModel.ViewIsAppearing();
                }
            }
        }
        else throw new InvalidOperationException("Page is not available");
    }

    protected void RemoveFromNavigation<T>(bool abool=false) where T : FreshBasePageModel
    {
        
        if(_page?.TryGetTarget(out var p) == true)
        {
            var pageType = GetPageTypeFromPageModel<T>();
            // ToArray snapshots the matches first because RemovePage changes the stack being
            // enumerated; every page of that type is removed.
            var last = p.Navigation.NavigationStack.Where(x => x.GetType() == pageType).ToArray();

            foreach (var t in last)
            {
                p.Navigation.RemovePage(t);
            }
        }
        else throw new InvalidOperationException("Page is not available");
    }

    protected async Task<string> DisplayActionSheet(string title, string cancel, string destruction,params string[] buttons)
    {
        if (_page?.TryGetTarget(out var p) == true)
        {
            return await p.DisplayActionSheet(title, cancel, destruction,buttons);
        }

        throw new InvalidOperationException("Page is not available");
    }

    /// <summary>
    /// Unlike the other helpers, both dispatch methods silently do nothing when no page is
    /// available.
    /// </summary>
    protected void Dispatch(Action action)
    {
        if (_page?.TryGetTarget(out var p) == true)
        {
             p.Dispatcher.Dispatch(action);
        }
    }

    protected async Task DispatchAsync(Action action)
    {
        if (_page?.TryGetTarget(out var p) == true)
        {
            await p.Dispatcher.DispatchAsync(action);
        }
    }
/// <param name="initData">Extra data passed here, can be null.</param>
/// <typeparam name="T">A page model, such as FirstPageModel.</typeparam>
    public T ResolvePageModel<T>(object initData = null) where T:FreshBasePageModel
    {
        // The new model shares this model's page reference but gets no previous-model reference
        // and is bound to no page.
        var model  = (FreshBasePageModel) IPlatformApplication.Current.Services.GetRequiredService<T>();

        model._page = _page;
            
        model.Init(initData);

        return (T)model;
    }

    public static Page ResolvePage<T>() where T : FreshBasePageModel
    {
        var pageTypeName = typeof(T).Name.Replace("PageModel", "Page");

        var pageType = GetPageTypeFromPageModel<T>();
        

        var page = (Page) IPlatformApplication.Current.Services.GetRequiredService(pageType);
        FreshBasePageModel model;

        if (page.BindingContext == null)
        {
            // This path uses Activator rather than the container, so T needs a public
            // parameterless constructor, and Init(null) runs only here.
            model = Activator.CreateInstance<T>();
            model.Init(null);
        }
        else
        {
            model = (FreshBasePageModel) page.BindingContext;
        }

        model._page = new WeakReference<Page>(page);
        page.BindingContext = model;

        // Attaching the shared static handler lets it detach itself, so ViewIsAppearing runs only
        // on the page's first appearance.
        page.Appearing += appearing;

        return page;
    }

    static EventHandler appearing = (s, e) =>
    {
        var p = (Page) s;
        p.Appearing -= appearing;
        ((FreshBasePageModel) p.BindingContext).ViewIsAppearing();
    };

        
}

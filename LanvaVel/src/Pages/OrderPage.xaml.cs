/*
 * Picks a control template for the order page from its size, device idiom and app settings, then
 * swaps it onto the root element. OnSizeAllocated chooses a key, sets the model's matching view
 * mode, asks it to show groups, then sets CurrentTemplate, which looks the key up in Resources, so
 * the constructor must register every key first.
 */
using LanvaVel.PageModels;

namespace LanvaVel.Pages;

public partial class OrderPage : ContentPage
{
    /// <summary>
    /// Taken from BindingContext; null until OnAppearing or OnBindingContextChanged sees a context.
    /// </summary>
    private OrderPageModel vm;

    /// <summary>
    /// Last size used under automatic orientation; only that path updates it.
    /// </summary>
    private double width;
    private double height;
    private bool isAutoOrientation;

    /// <summary>
    /// Setting the same key again (ordinal comparison) does nothing; a new key raises change
    /// notification and applies the template stored under it.
    /// </summary>
    private string CurrentTemplate
    {
        get => _currentTemplate;
        set
        {
            if (string.Equals(_currentTemplate, value, StringComparison.Ordinal))
                return;

            _currentTemplate = value;
            OnPropertyChanged();
            root.ControlTemplate = (ControlTemplate)Resources[value];
        }
    }
    private string _currentTemplate;
    public OrderPage()
    {
        InitializeComponent();
        // The layout and bar templates are built in code (the OrderPage.*Template.xaml.cs pieces); they must be
        // in the page's Resources before the first OnSizeAllocated picks one by key.
        Resources["VerticalNavBarTemplate"] = new ControlTemplate(LoadVerticalNavBarTemplate);
        Resources["ExtrasWithLastItem"] = new ControlTemplate(LoadEditingItemTemplate);
        Resources["OneViewTemplate"] = new ControlTemplate(BuildOrderLayout);
        Resources["SplitViewTabletTemplate"] = new ControlTemplate(new SplitViewTabletTemplate().LoadDataTemplate);
        Resources["SplitViewTemplate"] = CreateOrderContentTemplate();
        // Read once, so a later change to the orientation setting does not affect this page
        // instance.
        isAutoOrientation = App.Model.AppSettings.OrientationSetting == (int)Services.Orientation.Auto;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (vm == null)
        {
            vm = BindingContext as OrderPageModel;
            vm.EnsureElementVisible(OrderPageModel.ViewElement.Groups);
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (BindingContext != null)
        {
            vm = BindingContext as OrderPageModel;

            // A non-null template means a size was already allocated, so the new model is asked to
            // show groups at once.
            if(CurrentTemplate != null)
            {
                vm.EnsureElementVisible(OrderPageModel.ViewElement.Groups);
            }
        }
    }

    private void SetViewModeByTemplate(string template)
    {
        if (vm == null) return;
        // Every other key, including SplitViewTabletTemplate, maps to split view.
        vm.OrderViewMode = template == "OneViewTemplate"
            ? OrderPageModel.OrderViewModes.OneView
            : OrderPageModel.OrderViewModes.SplitView;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Since && binds tighter than ||, this runs when the width changed with both sizes
        // positive, or when the height changed.
        if (width > 0 && height > 0 && this.width != width ||
            this.height != height)
        {
            string newTemplate;
            if(isAutoOrientation == true)
            {
                this.width = width;
                this.height = height;
                // For example 800x600 gives SplitViewTemplate; 400x800 gives
                // SplitViewTabletTemplate on a tablet or desktop and OneViewTemplate on a phone.
                if (width > height)
                {
                    newTemplate = "SplitViewTemplate";
                }
                else if (Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Tablet ||
                    Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Desktop)
                {
                    newTemplate = "SplitViewTabletTemplate";
                }
                else
                {
                    newTemplate = "OneViewTemplate";
                }
            }
            else
            {
                // Here the saved view-mode setting decides, and the tablet template is never
                // chosen.
                if (App.Model.AppSettings.ViewModeSetting == (int)OrderPageModel.OrderViewModes.OneView)
                {
                    newTemplate = "OneViewTemplate";
                }
                else
                {
                    newTemplate = "SplitViewTemplate";
                }
            }

            if (newTemplate != CurrentTemplate)
            {
                // Mode and groups request happen before the template swap.
                SetViewModeByTemplate(newTemplate);
                vm?.EnsureElementVisible(OrderPageModel.ViewElement.Groups);
                CurrentTemplate = newTemplate;
            }
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the back press handled, so the hardware back button does not leave
        // this page.
        return true;
    }
}

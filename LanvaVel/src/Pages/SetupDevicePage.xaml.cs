using Microsoft.Maui.Controls.Xaml;

namespace LanvaVel.Pages;

/// <summary>
/// Represents the setup device page.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SetupDevicePage : ContentPage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SetupDevicePage"/> class.
    /// </summary>
    public SetupDevicePage()
    {
        // Builds the compiled XAML tree; its bindings resolve only once a BindingContext is
        // assigned.
        InitializeComponent();
    }
}

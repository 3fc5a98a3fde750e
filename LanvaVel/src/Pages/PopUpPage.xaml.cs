/*
 * Chooses a control template for the popup's root element from the page resources, based on
 * orientation and keyboard type, and swaps it only when the page size changes and the landscape
 * flag flips. The view model is taken from the binding context on the first resize that finds one.
 * Until then, no template is applied.
 */
#nullable disable
using LanvaVel.Helpers;
using LanvaVel.PageModels;
using FenteTia.Models;
using Microsoft.Maui.Controls.Xaml;
using LanvaVel;
using LanvaVel.Converters;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace LanvaVel.Pages;

public partial class PopUpPage : ContentPage
{
    PopUpPageModel vm;
    double width = 0;
    double height = 0;

    /// <summary>
    /// Null until the first template is applied. After that it holds the orientation of the current
    /// template, so a resize that keeps the same orientation leaves the template alone.
    /// </summary>
    bool? IsLandscape = default;

    public PopUpPage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the back press as handled, so the popup stays open.
        return true;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height); //must be called

        // A repeated call with an unchanged size does nothing.
        if (this.width != width || this.height != height)
        {
            this.width = width;
            this.height = height;
            bool landscape = width > height;

            if (this.vm == null && BindingContext != null)
            {
                this.vm = BindingContext as PopUpPageModel;
            }

            if (vm != null)
            {
                if (!IsLandscape.HasValue)
                {
                    IsLandscape = landscape;
                    var templateKey = GetTemplate();
                    var template = (ControlTemplate)Resources[templateKey];
                    root.ControlTemplate = template;
                }
                else
                {
                  if (IsLandscape.Value != landscape)
                    {
                        IsLandscape = landscape;
                        var templateKey = GetTemplate();
                        root.ControlTemplate = (ControlTemplate)Resources[templateKey];                        
                    }
                }
            }
        }
    }

    private string GetTemplate()
    {
        string orientation;
        if (IsLandscape.Value)
        {
            orientation = "Landscape";
        }
        else
        {
            orientation = "Portrait";
        }

        // Text input selects the full keyboard and every other input type the numeric one. For
        // example, landscape with numeric input yields "LandscapeNumKeyboard".
        if (vm.BindingModel.typeKeyboard == PopUpModel.InputType.Text)
            orientation += "FullKeyboard";
        else
            orientation += "NumKeyboard";

        return orientation;
    }
}

using LanvaVel.CustomControls;
using LanvaVel.PageModels;
using LanvaVel.ViewModels;
using Microsoft.Maui.Controls;
using System;

namespace LanvaVel.Pages;

public partial class OrderDetails : ContentView
{
    ProductsDrawable productsDrawable = new ProductsDrawable();
    public OrderDetails()
	{
		InitializeComponent();
	}

    protected override void OnSizeAllocated(double width, double height)
    {
        // Layout passes can report zero or negative sizes before the view is measured; skipping
        // them leaves Span unchanged until a real size arrives.
        if (width <= 0 || height <= 0)
            return;

        // The portrait setting forces two columns and overrides ItemsColumnsSetting; a setting of zero or
        // less keeps the current Span.
        if (App.Model.AppSettings.OrientationSetting == (int)Services.Orientation.Portait)
        {
            productsCollection.Span = 2;
        }
        else if (App.Model.AppSettings.ItemsColumnsSetting > 0)
        {
            productsCollection.Span = App.Model.AppSettings.ItemsColumnsSetting;
        }

        base.OnSizeAllocated(width, height);        
    }
}

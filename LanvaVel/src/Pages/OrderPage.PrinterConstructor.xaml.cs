/*
 * Builds the order page from an injected page model and Bluetooth print driver, keeping both in
 * fields shared with the rest of the partial class.
 */
using CommunityToolkit.Maui.Views;
using LanvaVel.Models;
using LanvaVel.PageModels;
using LanvaVel.Services;
using LanvaVel.Services.Hardware.Printing;
using LanvaVel.Settings;
using LanvaVel.Static;
using LanvaVel.Templates.Payload;
using PrisaRix.Hardware.Common;
using PrisaRix.Hardware.Services.Printer;
using PrisaRix.Hardware.Services.Printer.Builder;
using PrisaRix.Hardware.Services.Printer.Templates;

namespace LanvaVel.Pages;

public partial class OrderPage
{
    public OrderPage(OrderPageModel model, IBluetoothPrintDriver printer)
    {
        // Set before InitializeComponent, so bindings declared in XAML already find the model.
        BindingContext = model;
        _model = model;

        InitializeComponent();

        _printer = printer;

        base.OnAppearing();
    }
}

using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using LanvaVel.Controllers.Database.Datatabase_Models;
using LanvaVel.Logging;
using LanvaVel.Objects;
using LanvaVel.Objects.Enums;
using LanvaVel.Pages.Checkout;
using LanvaVel.Pages.Checkout.Dialogs;
using LanvaVel.Pages.Categories;
using LanvaVel.PageModels;
using LanvaVel.Templates.Categories;
using LanvaVel.Templates.Orders;
using MultipleScreenOrientation.Essentials;
using PrisaRix.Templates.Common;
using PrisaRix.Templates.Orders;
using PrisaRix.Common.Extensions;
using static Microsoft.Maui.ApplicationModel.Permissions;
#if ANDROID25_0_3
using PrisaRix.Hardware.Printer.Extensions;
using PrisaRix.Hardware.Printer;
using PrisaRix.Hardware.BluetoothPrinter;
#endif
using LanvaVel.Templates;
using Microsoft.Maui.Controls.Shapes;
#if ANDROID25_0_3
using Android;
using Android.App;
using AndroidX.Core.App;
using Microsoft.AppCenter.Distribute;
#endif
using Microsoft.Maui.Controls.PlatformConfiguration;
using LanvaVel.Pages.ControlPanel.Hardware.Printers;
using Microsoft.Maui.ApplicationModel;
using PrisaRix.Services.Payments.AppGateway.Devices;
using PrisaRix.Services.Payments.AppGateway.Models.Responses;
using PrisaRix.Services.Payments.AppGateway.Models.Responses.Interfaces;
using Font = Microsoft.Maui.Font;

namespace LanvaVel.Pages
{
    public partial class OrderPage : ContentPage
    {

    }
}

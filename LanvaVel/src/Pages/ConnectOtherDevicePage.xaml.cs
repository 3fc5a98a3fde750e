/*
 * A page whose constructor only loads its XAML-defined layout, with no further logic.
 */
using CommunityToolkit.Mvvm.Messaging;


using FenteTia.Notifications;

using PrisaRix.Services.Payments.AppGateway;

#nullable disable warnings

namespace LanvaVel.Pages;

public partial class ConnectOtherDevicePage : ContentPage
{

    public ConnectOtherDevicePage()
    {
        InitializeComponent();
    }


}

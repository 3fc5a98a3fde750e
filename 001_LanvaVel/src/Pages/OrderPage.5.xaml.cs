using CommunityToolkit.Maui.Extensions;


namespace LanvaVel.Pages;

public partial class OrderPage : ContentPage
{

}

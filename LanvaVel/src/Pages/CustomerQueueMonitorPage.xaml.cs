/*
 * Code-behind for a XAML content page that builds its markup-declared controls when constructed,
 * before any handler runs.
 */
using System.ComponentModel;

namespace LanvaVel.Pages;

public partial class CustomerQueueMonitorPage : ContentPage
{
    public CustomerQueueMonitorPage()
    {
        InitializeComponent();
    }
    private void DataTrigger_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        
    }
}

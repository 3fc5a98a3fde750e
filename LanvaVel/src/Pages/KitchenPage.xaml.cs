/*
 * Code-behind that copies the collection view's current selection into the page model's selected
 * department ids on every selection change.
 */
using LanvaVel.PageModels;
using FenteTia.Models.Kitchen;

namespace LanvaVel.Pages;

public partial class KitchenPage : ContentPage
{
    public KitchenPage()
    {
        InitializeComponent();
    }

    private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (BindingContext is KitchenPageModel model)
        {
            // Clearing first makes the list match the whole current selection instead of piling up
            // earlier picks.
            model.SelectedDepartments.Clear();
            foreach (KitchenTmhmata item in e.CurrentSelection)
            {
                model.SelectedDepartments.Add(item.Id);
            }
        }
    }
}

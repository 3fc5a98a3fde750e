/*
 * Uses the folder template for category view models that have children, and the category template
 * for everything else, including items that are not categories.
 */
using LanvaVel.ViewModels;

namespace LanvaVel.CustomControls;

class CategoriesTemplateSelector : DataTemplateSelector
{
    public DataTemplate? CategoryTemplate { get; set; }

    public DataTemplate? FolderTemplate { get; set; }

    protected override DataTemplate? OnSelectTemplate(object item, BindableObject container)
    {
        if (item is CategoryVM vm && vm.HasChildren)
        {
            return FolderTemplate;
        }
        else
        {
            return CategoryTemplate;
        }
    }
}

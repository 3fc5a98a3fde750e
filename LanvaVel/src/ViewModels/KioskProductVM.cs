/*
 * Adds to ProductViewModel a category description that notifies bindings through
 * RaisePropertyChanged.
 */
using FenteTia.Models;

namespace LanvaVel.ViewModels;

internal class KioskProductVM : ProductViewModel
{
    private string _categoryDescription;

    public string CategoryDescription
    {
        get => _categoryDescription;
        set
        {
            // Ordinal comparison is case-sensitive, so a change in letter case alone still
            // notifies.
            if (string.Equals(_categoryDescription, value, StringComparison.Ordinal))
            {
                return;
            }

            _categoryDescription = value;
            RaisePropertyChanged("CategoryDescription");
        }
    }
}

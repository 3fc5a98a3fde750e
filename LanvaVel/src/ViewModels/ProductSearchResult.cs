/*
 * Extends the product view model with a category description that notifies listeners only when its
 * text actually changes.
 */
using System;

namespace LanvaVel.ViewModels
{
    public class ProductSearchResult : ProductViewModel
    {
        #region CategoryDescription
        string categoryDescription;
        public string CategoryDescription
        {
            get { return categoryDescription; }
            set
            {
                // Ordinal comparison treats two nulls as equal, so setting the same value again
                // raises nothing.
                if (string.Equals(categoryDescription, value, StringComparison.Ordinal))
                    return;
                categoryDescription = value;
                RaisePropertyChanged(nameof(CategoryDescription));
            }
        }
        #endregion

        public ProductSearchResult() : base() { }
    }
}

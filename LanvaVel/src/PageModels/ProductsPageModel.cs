/*
 * Page model that loads a product list from the server proxy the first time its view appears and
 * exposes it to the view with change notification.
 */
using System.Collections.Generic;
using FreshMvvm.Maui;
using LanvaVel.Helpers;
using FenteTia.Models;
using FenteTia.Proxy;

namespace LanvaVel.PageModels
{
    class ProductsPageModel : FreshBasePageModel
    {
        public List<ProductModel> Products
        {
            get => products;
            set
            {
                // List does not override Equals, so this compares references, and only a different
                // list instance raises a notification.
                if (Equals(products, value))
                {
                    return;
                }

                products = value;
                RaisePropertyChanged(nameof(Products));
            }
        }


        #region Methods

        protected override async void ViewIsAppearing()
        {
            // The list is loaded only while it is null, so later appearances keep the first
            // result.
            if (Products == null)
            {
                var products = await App.Model.Proxy.GetProductsAsync(10);
                Products = new List<ProductModel>(products);
            }
        }
        #endregion

        #region Fields

        private List<ProductModel> products;

        #endregion
    }
}

/*
 * Lets the user pick extras and a quantity for one product and then adds it to the kiosk cart.
 * Init receives a ProductModel and loads its extras through KioskService. It pre-checks default
 * extras and groups them by category name, with required categories first. Quantity changes
 * through the plus and minus commands or a "qnt" query attribute, and it drives Total. AddToCart
 * sends the checked extras, quantity and Total to the cart and then pops the page. Total reads the
 * product, so it needs Init to have received a ProductModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FreshMvvm.Maui;
using LanvaVel.Models.Kiosk;
using LanvaVel.Services;
using FenteTia.Models;

namespace LanvaVel.PageModels.Kiosk
{
    internal partial class KioskExtrasPageModel : FreshBasePageModel, IQueryAttributable
    {
        private readonly KioskService kioskService;
        private readonly IDataStorageService dataStorageService;

        public KioskExtrasPageModel(KioskService kioskService, IDataStorageService dataStorageService)
        {
            this.kioskService = kioskService;
            this.dataStorageService = dataStorageService;

            // A new page always starts at quantity 1.
            this.Quantity = 1;
        }

        private List<KioskExtraGroup> extras;

        public List<KioskExtraGroup> Extras
        {
            get => extras;
            set { if (object.Equals(this.extras, value)) return; this.extras = value; RaisePropertyChanged(nameof(Extras)); }
        }

        public override async void Init(object initData)
        {
            // Any initData that is not a ProductModel leaves product and Extras unset.
            if (initData is not ProductModel product)
            {
                return;
            }
            
            this.product = product;
            
            var categories = await kioskService.GetAllExtrasForItem(product);

            if (categories is null) return;

            foreach (var item in categories)
            {
                // An extra starts checked only when ChkDef is set and Modif is null or empty.
                if (item.ChkDef && string.IsNullOrEmpty(item.Modif))
                {
                    item.IsChecked = true;
                }
            }

            // Descending order on the nullable Required puts true first, then false, then null.
            // GroupBy keeps the order in which each category name first appears, so groups holding
            // a required extra come first.
            var sorted = categories.OrderByDescending(x => x.Category?.Required)
                                    .GroupBy(x => x.ExtraCategName)
                                    .Select(x => new KioskExtraGroup(x.Key, x));

            this.Extras = sorted.ToList();
        }

        private decimal quantity;

        public decimal Quantity
        {
            get => quantity;
            set 
            { 
                // Besides Quantity, the setter raises Total and both quantity commands so their
                // bindings re-evaluate.
                if (decimal.Equals(this.quantity, value)) return; 

                this.quantity = value; 

                RaisePropertyChanged(nameof(Total));
                RaisePropertyChanged(nameof(PlusQntCommand));
                RaisePropertyChanged(nameof(MinusQntCommand));
                RaisePropertyChanged(nameof(Quantity));
            }
        }

        private string imageUrl;

        public string ImageUrl
        {
            get => imageUrl;
            set 
            { 
                if (string.Equals(this.imageUrl, value, StringComparison.Ordinal)) 
                    return; 
                
                this.imageUrl = value; 
                RaisePropertyChanged(nameof(ImageUrl)); 
            }
        }

        private string shortInfo;

        public string ShortInfo
        {
            get => shortInfo;
            set 
            { 
                if (string.Equals(this.shortInfo, value, StringComparison.Ordinal)) return; 

                this.shortInfo = value; 
                RaisePropertyChanged(nameof(ShortInfo)); 
            }
        }

        ProductModel product;

        /// <summary>
        /// Total counts only the product price times the quantity, so extras do not add to it. For
        /// example, quantity 2 at 4.50 gives 9.00.
        /// </summary>
        public decimal Total => Quantity * product.timhm1;
        public KioskSettings KioskSettings => App.Model.KioskSettings;
        [RelayCommand]
        private async Task AddToCart()
        {
            var extras = this.Extras.SelectMany(x => x.Extras).Where(x => x.IsChecked).ToArray();

            foreach (var item in extras)
            {
                // Each checked extra's Qnt is set to 1, whatever the product quantity is.
                item.Qnt = 1;
            }

            kioskService.Cart.AddItem(product, Quantity, Total, extras);

            // KioskProductOrderPageModel is removed from navigation before this page pops.
            this.RemoveFromNavigation<KioskProductOrderPageModel>();

            await this.PopPageModel(animate: true);

        }

        [RelayCommand]
        private void SaveToCart()
        {
        }

        [RelayCommand]
        private void PlusQnt()
        {
            Quantity += 1;
        }

        [RelayCommand]
        private void MinusQnt()
        {
            // The quantity never goes below 1 through this command. A value of 1, or anything
            // under 2, is left as it is.
            if (Quantity >= 2)
            {
                Quantity -= 1;
            }
        }


        public void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            // A missing or unparsable "qnt" leaves Quantity unchanged. Parsing uses the current
            // culture, and no lower bound is applied.
            if (query.TryGetValue("qnt", out var qnt) && decimal.TryParse(qnt?.ToString(), out var qntVal))
            {
                Quantity = qntVal;
            }
        }
    }
}

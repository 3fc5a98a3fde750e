/*
 * Builds the order screen for picking the contents of a menu item, where each menu group becomes a
 * category limited to a fixed quantity. The menu groups are loaded once in SetCategoriesAsync and
 * cached in a field. LoadItemsByGroup, CreateCartItemFromProduct and AddEditingItemToCartAsync all
 * read that field, so categories must be set before they run. Each group's products come from the
 * base loader for its linked groups, minus any negated products. Cart quantities are capped at the
 * group's quantity, and a group's category turns green once its selected total reaches that
 * quantity.
 */
using LanvaVel.Services;
using LanvaVel.ViewModels;
using FenteTia.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanvaVel.PageModels
{
    public class MenuSelectionPageModel : OrderPageModel
    {
        /// <summary>
        /// The menu line being filled in, handed over through Init.
        /// </summary>
        private OrderItemViewModel menuOrderItem;

        public MenuSelectionPageModel(IDataStorageService dataStorageService, PricelistService pricelistService, ProductStockService productStockService) : base(dataStorageService, productStockService, pricelistService)
        {

        }

        /// <summary>
        /// Stays null until the first SetCategoriesAsync call, then is reused.
        /// </summary>
        private IList<ProductMenuGroup> menuGroups;

        public OrderItemViewModel MenuOrderItem { get => menuOrderItem; set { if (Equals(menuOrderItem, value)) return; menuOrderItem = value; RaisePropertyChanged(); } }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Without init data, MenuOrderItem keeps its current value.
            if (initData != null)
                MenuOrderItem = (OrderItemViewModel)initData;
        }

        protected override async Task SetCategoriesAsync(CategoryModel onlyForParent)
        {
            if (menuGroups == null)
                menuGroups = await LoadGroupsOfMenu();

            // With no groups, no categories are added.
            if (menuGroups.Count == 0)
                return;

            foreach (var group in menuGroups)
            {
                Categories.Add(new CategoryVM { perig = $"{group.Quantity}X oooo", Id = group.IdGroup });
            }
        }

        public override async Task LoadItemsByGroup(int groupId)
        {
            // First throws if groupId matches no cached group.
            var g = menuGroups.Where(x => x.IdGroup == groupId).First();
            // Base loading runs once for each item that has an IdOmada, so products from several
            // groups pile up in CurrentItems.
            foreach (var c in g.Items.Where(c => c.IdOmada.HasValue))
            {
                await base.LoadItemsByGroup(c.IdOmada.Value);
            }
            // Negated items then remove products by matching IdApoth against item id, after all
            // additions are done.
            foreach (var exclude in g.Items?.Where(x => x.IsNegation))
            {
                CurrentItems.RemoveAll(x => x.id == exclude.IdApoth);
            }
        }


        protected override OrderItemViewModel CreateCartItemFromProduct(ProductViewModel item, int categoryId, decimal uprice)
        {
            var cartItm = base.CreateCartItemFromProduct(item, categoryId, uprice);
            var mg = menuGroups.Where(x => x.IdGroup == cartItm.GroupId).First();
            // For example, with Qnt 3 and a group Quantity of 2, the item is cut down to 2.
            if (cartItm.Qnt > mg.Quantity)
            {
                cartItm.Qnt = mg.Quantity;
                return cartItm;
            }
            return cartItm;
        }

        public override async Task AddEditingItemToCartAsync()
        {
            await base.AddEditingItemToCartAsync();
            foreach (var mg in menuGroups)
            {
                // A category only turns green on an exact match, so a total above Quantity leaves
                // it unchanged.
                if (GetSelectedQntOfGroup(mg) == mg.Quantity)
                {
                    Categories.Where(x => x.Id == mg.IdGroup).First().ColorHex = Microsoft.Maui.Graphics.Colors.Green.ToHex();
                }
            }
        }

        private decimal GetSelectedQntOfGroup(ProductMenuGroup mg)
        {
            // Cast throws if CurrentItems holds anything other than OrderItemViewModel.
            return CurrentItems.Cast<OrderItemViewModel>().Where(x => x.GroupId == mg.IdGroup).Sum(x => x.Qnt);
        }

        private Task<List<ProductMenuGroup>> LoadGroupsOfMenu()
        {
            return Task.FromResult(new List<ProductMenuGroup>());
        }
    }
}

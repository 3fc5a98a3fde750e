/*
 * A page model for editing one order line's quantity, net unit price and total, with an optional
 * save of the price back to the product. Init receives an InitData, keeps its item and price list,
 * seeds three text fields from the item and clones it for undo. The view edits one part at a time
 * through PartText, and each part's setter writes the parsed value into EditItem and recomputes
 * the other text directly. Ok keeps the live edits, Cancel copies fields back from the clone, and
 * Save pushes the description and price to the product through App.Model.Proxy.
 */
using System;

using LanvaVel.Models;
using FenteTia;
using FenteTia.Models;

namespace LanvaVel.PageModels
{
    public partial class OrderItemEditPageModel : FreshMvvm.Maui.FreshBasePageModel
    {
        /// <summary>
        /// Chosen by Init from InitData.PriceList; Save uses it to pick which timhm field gets the
        /// new price and which column name goes into a new price entry.
        /// </summary>
        private byte pricelist = 1;
        private IExtraItemViewModel _editItem;
        public IExtraItemViewModel EditItem
        {
            get { return this._editItem; }
            set
            {
                if (object.Equals(this._editItem, value))
                    return;

                this._editItem = value;

                this.RaisePropertyChanged(nameof(this.EditItem));
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;

                this.RaisePropertyChanged(nameof(this.IsBusy));
            }
        }

        /// <summary>
        /// Init reads these values only when it is handed an instance of this class; any other
        /// argument leaves the page model unset.
        /// </summary>
        public class InitData
        {
            public IExtraItemViewModel OrderItem;
            public byte PriceList;
            public EditingPart DefaultEditPart = EditingPart.None;

            public bool CanChangePrices { get; set; } = true;
        }

        /// <summary>
        /// Taken in Init before any edit; Cancel restores Qnt, UPrice and Description from it.
        /// </summary>
        IExtraItemViewModel undoCopy;

        /// <summary>
        /// Selects which text property PartText reads and writes; None is treated like Qnt there.
        /// </summary>
        public enum EditingPart
        {
            None,
            Qnt,
            UnitPrice,
            FinalPrice
        }
        public EditingPart DefaultEditPart;

        private EditingPart _editPart;
        /// <summary>
        /// Raising the selection flags and PartText here keeps the view's highlighted part and
        /// displayed text in step with any change of part.
        /// </summary>
        public EditingPart editPart
        {
            get { return _editPart; }
            set
            {
                if (_editPart == value)
                    return;

                _editPart = value;

                this.RaisePropertyChanged(nameof(this.IsQntSelected));
                this.RaisePropertyChanged(nameof(IsUnitPriceSelected));
                this.RaisePropertyChanged(nameof(IsFinalPriceSelected));
                this.RaisePropertyChanged(nameof(this.PartText));
                this.RaisePropertyChanged(nameof(this.SelectPartCommand));
                this.RaisePropertyChanged(nameof(this.editPart));
            }
        }

        /// <summary>
        /// Set to true by Init and whenever SelectPart switches to another part; this class never
        /// sets it back to false.
        /// </summary>
        private bool _overWriteValueOnInput = false;
        public bool OverWriteValueOnInput
        {
            get => _overWriteValueOnInput;
            set
            {
                if (_overWriteValueOnInput == value)
                    return;

                _overWriteValueOnInput = value;

                this.RaisePropertyChanged(nameof(this.OverWriteValueOnInput));
            }
        }

        private bool _isQntEnabled = false;
        public bool IsQntEnabled
        {
            get => _isQntEnabled;
            set
            {
                if (_isQntEnabled == value)
                    return;

                _isQntEnabled = value;

                this.RaisePropertyChanged(nameof(this.IsQntEnabled));
            }
        }

        private bool _isUnitPiceEnabled = false;
        public bool IsUnitPriceEnabled
        {
            get => _isUnitPiceEnabled;
            set
            {
                if (_isUnitPiceEnabled == value)
                    return;

                _isUnitPiceEnabled = value;

                this.RaisePropertyChanged(nameof(this.IsUnitPriceEnabled));
            }
        }

        private bool _isFinalPriceEnabled = false;
        public bool IsFinalPriceEnabled
        {
            get => _isFinalPriceEnabled;
            set
            {
                if (_isFinalPriceEnabled == value)
                    return;

                _isFinalPriceEnabled = value;

                this.RaisePropertyChanged(nameof(this.IsFinalPriceEnabled));
            }
        }

        /// <summary>
        /// Derived from editPart, so they change only through its setter.
        /// </summary>
        public bool IsQntSelected => editPart == EditingPart.Qnt;
        public bool IsUnitPriceSelected => editPart == EditingPart.UnitPrice;
        public bool IsFinalPriceSelected => editPart == EditingPart.FinalPrice;

        /// <summary>
        /// Text fields are written through their backing fields so the setters do not run and
        /// recompute EditItem from partial values.
        /// </summary>
        public override void Init(object initData)
        {
            if (initData is InitData data)
            {
                this.editPart = data.DefaultEditPart;
                this.EditItem = data.OrderItem;
                this.pricelist = data.PriceList;

                // With no item the text fields stay null and no undo copy is made.
                if (this.EditItem is null)
                    return;

                // The net price is UPrice minus DiscountAmount; for UPrice 15, DiscountAmount 3
                // and Qnt 2 this gives "12.00", "2" and "24.00". The N2 format uses the current
                // culture's separators.
                this._unitPrice = (this.EditItem.UPrice - this.EditItem.DiscountAmount).ToString("N2");
                this._qnt = this.EditItem.Qnt.ToString();
                this._finalPrice = ((this.EditItem.UPrice - this.EditItem.DiscountAmount) * this.EditItem.Qnt).ToString("N2");

                this.OverWriteValueOnInput = true;

                // The clone is cast to the interface; if Clone returns another type, undoCopy is
                // null.
                this.undoCopy = this.EditItem.Clone() as IExtraItemViewModel;

                // Both price parts follow the one flag; quantity enablement is not touched here.
                if (data.CanChangePrices == false)
                {
                    this.IsFinalPriceEnabled = false;
                    this.IsUnitPriceEnabled = false;
                }
                else
                {
                    this.IsFinalPriceEnabled = true;
                    this.IsUnitPriceEnabled = true;
                }
            }
        }

        private string _finalPrice;
        public string FinalPrice
        {
            get => _finalPrice;
            set
            {
                if (string.Equals(_finalPrice, value, StringComparison.Ordinal))
                    return;

                // Quantity is later found by dividing by the net price, so with a net price of
                // zero or less the input is dropped and the page switches to the unit price part
                // instead.
                if ((this.EditItem.UPrice - this.EditItem.DiscountAmount) <= 0m)
                {
                    this.editPart = EditingPart.UnitPrice;

                    return;
                }

                // A cleared total becomes "0", which gives a quantity of 0.
                if (string.IsNullOrEmpty(value))
                    value = "0";

                this._finalPrice = value;

                this.RaisePropertyChanged(nameof(this.PartText));
                this.RaisePropertyChanged(nameof(this.FinalPrice));

                // Text that does not parse is kept for display, but EditItem stays unchanged.
                if (decimal.TryParse(this._finalPrice, out decimal dValue))
                {
                    // Quantity is derived from the total. For example, a total of 30 with a net
                    // unit price of 12 gives Qnt 2.5.
                    this.EditItem.Qnt = dValue / (this.EditItem.UPrice - this.EditItem.DiscountAmount);
                    // Written to the backing field so the Qnt setter does not recompute the total
                    // and overwrite what was typed.
                    this._qnt = this.EditItem.Qnt.ToString();
                    this.RaisePropertyChanged(nameof(this.Qnt));
                }
            }
        }

        private string _qnt;

        public string Qnt
        {
            get => _qnt;
            set
            {
                if (string.Equals(this._qnt, value, StringComparison.Ordinal))
                    return;

                // The raw text is stored even when it does not parse, so partial input such as
                // "2." stays visible.
                this._qnt = value;

                this.RaisePropertyChanged(nameof(this.PartText));
                this.RaisePropertyChanged(nameof(this.Qnt));

                if (decimal.TryParse(value, out decimal dValue))
                {
                    this.EditItem.Qnt = dValue;

                    // The total follows the new quantity; for net price 12 and Qnt "3" it becomes
                    // "36.00". The backing field is used so the FinalPrice setter does not derive
                    // the quantity back.
                    this._finalPrice = ((this.EditItem.UPrice - this.EditItem.DiscountAmount) * this.EditItem.Qnt).ToString("N2");

                    this.RaisePropertyChanged(nameof(this.FinalPrice));
                }
            }
        }

        private string _unitPrice;
        public string UnitPrice
        {
            get => _unitPrice;
            set
            {
                if (string.Equals(this._unitPrice, value, StringComparison.Ordinal))
                    return;

                this._unitPrice = value;

                this.RaisePropertyChanged(nameof(this.PartText));
                this.RaisePropertyChanged(nameof(this.UnitPrice));

                if (decimal.TryParse(value, out decimal dValue))
                {
                    // The entered value is the net price, so the discount is added back to keep
                    // UPrice minus DiscountAmount equal to it; with a discount of 3, entering 10
                    // stores UPrice 13.
                    this.EditItem.UPrice = dValue + this.EditItem.DiscountAmount;

                    this._finalPrice = ((this.EditItem.UPrice - this.EditItem.DiscountAmount) * this.EditItem.Qnt).ToString("N2");

                    this.RaisePropertyChanged(nameof(this.FinalPrice));
                }
            }
        }

        /// <summary>
        /// Routes reads and writes to the active part, so one input field can serve all three
        /// values.
        /// </summary>
        public string PartText
        {
            get { return (this.editPart == EditingPart.UnitPrice) ? this.UnitPrice : (this.editPart == EditingPart.FinalPrice) ? this.FinalPrice : this.Qnt; }
            set
            {
                // Skipping equal text avoids re-running the part setter and recomputing the
                // dependent values.
                if (string.Equals(this.PartText, value, StringComparison.Ordinal))
                    return;

                if (this.editPart == EditingPart.UnitPrice)
                    this.UnitPrice = value;
                else if (this.editPart == EditingPart.FinalPrice)
                    this.FinalPrice = value;
                else
                    this.Qnt = value;

                this.RaisePropertyChanged(nameof(this.PartText));
            }
        }

        [CommunityToolkit.Mvvm.Input.RelayCommand]
        public void SelectPart(string partString)
        {
            // Unknown strings keep the current part, so nothing changes for them.
            var selectedPart = this.editPart;

            if (partString == "Qnt")
                selectedPart = EditingPart.Qnt;
            else if (partString == "UnitPrice")
                selectedPart = EditingPart.UnitPrice;
            else if (partString == "FinalPrice")
                selectedPart = EditingPart.FinalPrice;

            // Only a real change of part resets overwrite mode, so the next input replaces the
            // shown value.
            if (selectedPart != this.editPart)
            {
                this.editPart = selectedPart;
                this.RaisePropertyChanged(nameof(this.IsQntSelected));
                this.RaisePropertyChanged(nameof(this.IsUnitPriceSelected));
                this.RaisePropertyChanged(nameof(this.IsFinalPriceSelected));
                this.OverWriteValueOnInput = true;
            }
        }

        [CommunityToolkit.Mvvm.Input.RelayCommand]
        public async System.Threading.Tasks.Task Ok()
        {
            // Edits are applied to EditItem as they are typed, so confirming only needs to close
            // the page.
            await this.PopPageModel();
        }

        [CommunityToolkit.Mvvm.Input.RelayCommand]
        public async System.Threading.Tasks.Task Cancel()
        {
            // These three fields are the ones copied back from the clone taken in Init.
            this.EditItem.Qnt = this.undoCopy.Qnt;
            this.EditItem.UPrice = this.undoCopy.UPrice;
            this.EditItem.Description = this.undoCopy.Description;

            await this.PopPageModel();
        }

        [CommunityToolkit.Mvvm.Input.RelayCommand]
        public async System.Threading.Tasks.Task Save()
        {
            var KalService = App.Model.Proxy;

            // The product is fetched by the item's idAPOTH; if none comes back, nothing is saved
            // and no alert is shown.
            var prod = await KalService.GetProductAsync<ProductModel>(this.EditItem.idAPOTH);

            if (prod is not null)
            {
                // Description always goes to perig; the price is written only for price lists 1 to
                // 4, any other value leaves every timhm field as it was.
                prod.perig = this.EditItem.Description;

                if (this.pricelist == 1)
                    prod.timhm1 = this.EditItem.UPrice;
                else if (this.pricelist == 2)
                    prod.timhm2 = this.EditItem.UPrice;
                else if (this.pricelist == 3)
                    prod.timhm3 = this.EditItem.UPrice;
                else if (this.pricelist == 4)
                    prod.timhm4 = this.EditItem.UPrice;

                // A null result is taken as failure and reported with the failure alert.
                var result = await KalService.SaveProductAsync(prod);

                if(result is not null)
                {
                    await this.DisplayAlert("", FenteTia.MultiLang.ActionCompleted, "OK");
                    
                    // When the fetched product has no price entries, a single entry is built on it
                    // after the save, carrying the saved price, the product's idfpa and the name
                    // of the timhm field that was written.
                    if(prod.UnitPrices is null)
                    {
                        //Manual synch with server
                        prod.UnitPrices = new ProductPriceListModel[1];

                        ProductPriceListModel priceModel = new ProductPriceListModel();
                        priceModel.Price = this.EditItem.UPrice;
                        priceModel.idFpa = prod.idfpa;

                        if (this.pricelist == 1)
                            priceModel.Column = "timhm1";
                        else if (this.pricelist == 2)
                            priceModel.Column = "timhm2";
                        else if (this.pricelist == 3)
                            priceModel.Column = "timhm3";
                        else if (this.pricelist == 4)
                            priceModel.Column = "timhm4";

                        prod.UnitPrices[0] = priceModel;
                    }
                }
                else 
                    await this.DisplayAlert("", FenteTia.MultiLang.ActionFaild, "OK");
            }

        }
    }
}

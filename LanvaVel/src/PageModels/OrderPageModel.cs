/*
 * Runs the order-taking page. The user browses categories and products, builds a cart of lines in
 * OrderItems, edits each line's quantity, PAREA, PIATO and extras, applies discounts, and sends
 * the order through App.Model.Proxy. EnsureElementVisible decides which panels show, from the
 * requested ViewElement and the OrderViewMode read from settings, and GoBackCommand walks back
 * through the same states. Init must run first: it resolves the shared ExtrasPageModel and resets
 * the order, and ViewIsAppearing then loads the price-list column and the categories. CurrentQnt,
 * CurrentPAREA, CurrentPIATO and EditingItem are shared by the product, keyboard and popup
 * commands, and changes to OrderItems recalculate OrderSum.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using FenteTia.Models;
using LanvaVel.ViewModels;
using FreshMvvm.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using FenteTia.Proxy;
using LightInject;
using LanvaVel.Models;
using Microsoft.Maui.Devices;
using LanvaVel.Helpers;
using CommunityToolkit.Maui.Alerts;
using LanvaVel.Services;
using System.Text.Json;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;




namespace LanvaVel.PageModels
{
    public partial class OrderPageModel : FreshBasePageModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Panel states that EnsureElementVisible can switch to. _currentViewElement holds the
        /// current one, and GoBackCommand, AddEditingItemToCartAsync, ShowReviewCommandExecute and
        /// IsAddItemButtonVisible all branch on it.
        /// </summary>
        public enum ViewElement
        {
            /// <summary>
            /// The field default until Init's ResetOrder moves to Groups. In OneView it is the only
            /// state GoBackCommand does not list, so it falls to the Android hold-to-go-back toast.
            /// </summary>
            None,
            Groups,
            Items,
            Review,
            Extras,
            /// <summary>
            /// Reached only through EnsureElementVisible callers. GoBackCommand returns to Review
            /// from it in both OneView and SplitView.
            /// </summary>
            ExtrasReviewPortrait,
            /// <summary>
            /// Set by EditCartItemCommand after opening a cart line's extras. GoBackCommand returns
            /// to Review in OneView and to Groups in SplitView.
            /// </summary>
            ExtrasReviewLanscape

        }

        /// <summary>
        /// Layouts chosen by setOrderViewMode from ViewModeSetting 0 to 3. EnsureElementVisible
        /// sets panel flags only for OneView and SplitView, apart from ExtrasReviewPortrait, so in
        /// the other two modes the flags keep the values they already had.
        /// </summary>
        public enum OrderViewModes
        {
            OneView,
            SplitView, //Aristera review/extras - Deksia groups/items
            /// <summary>
            /// In this mode the send, review and add buttons are hidden, and
            /// ProductSelectCommandExecute puts a product that has extras into the cart directly.
            /// </summary>
            FourSpitView,
            /// <summary>
            /// Hides the same buttons as FourSpitView.
            /// </summary>
            AutoByRotation
        }


        /// <summary>
        /// Source of categories, products by category or code, and the failed-order store with its
        /// count.
        /// </summary>
        private readonly IDataStorageService _dataStorageService;
        /// <summary>
        /// Read only in LoadItemsByGroup, to mark products as out of stock or near the end.
        /// </summary>
        protected readonly ProductStockService productStockService;
        /// <summary>
        /// Gives the price-list column for the current ProgramType and Table. It is asked in
        /// ViewIsAppearing, and again by the product commands whenever the column is null.
        /// </summary>
        protected readonly PricelistService pricelistService;




        #region PageModel

        /// <summary>
        /// Filters the products in LoadItemsByGroup, chooses the price list and is passed to the
        /// discount preview.
        /// </summary>
        private ProgramType _programType;
        public ProgramType ProgramType
        {
            get => _programType;
            set
            {
                if (_programType == value)
                    return;

                _programType = value;
                RaisePropertyChanged(nameof(ProgramType));
            }
        }

        /// <summary>
        /// Table the order is for. Its Id is sent with the order, and its State decides whether
        /// ViewIsAppearing asks for Atoma.
        /// </summary>
        private TableViewModel _table;
        public TableViewModel Table {
            get => _table;
            set {
                if (Equals(_table, value))
                    return;

                _table = value;
                RaisePropertyChanged(nameof(Table));
            }
        }


        /// <summary>
        /// The CollectionChanged and ItemPropertyChanged handlers are attached to the collection
        /// made in the constructor.
        /// </summary>
        private FullyObservableCollection<IExtraItemViewModel> _orderItems;

        /// <summary>The line added last, raised whenever the lines change.</summary>
        public IExtraItemViewModel LastItem => OrderItems?.LastOrDefault();

        /// <summary>
        /// The cart. Each line is an IExtraItemViewModel, and SendOrderCommandExcecute and the
        /// discount commands treat every line as an OrderItemViewModel.
        /// </summary>
        public FullyObservableCollection<IExtraItemViewModel> OrderItems
        {
            get
            {
                return _orderItems;
            }
            set
            {
                if (Equals(_orderItems, value))
                    return;

                _orderItems = value;
                // Each of these command properties builds a new Command on every read. Raising
                // them makes bindings fetch a command that sees the new collection.
                RaisePropertyChanged(nameof(QntPlusReviewCommand));
                RaisePropertyChanged(nameof(DeleteReviewCommand));
                RaisePropertyChanged(nameof(ChangeQntCommand));
                RaisePropertyChanged(nameof(KerasmaPosostoCommand));
                RaisePropertyChanged(nameof(KerasmaPosoCommand));
                RaisePropertyChanged(nameof(OrderItems));
            }
        }

        /// <summary>
        /// Line being built or edited. After AddEditingItemToCartAsync with auto-add on, it is the
        /// same object that sits in OrderItems, so later edits through it change that cart line.
        /// </summary>
        private IExtraItemViewModel _editingItem;
        public IExtraItemViewModel EditingItem
        {
            get
            {
                return _editingItem;
            }
            set
            {
                if (Equals(_editingItem, value))
                    return;

                _editingItem = value;

                // Raised so bindings fetch fresh instances of these getter-built commands, which
                // write to EditingItem.
                RaisePropertyChanged(nameof(PareaItemCommand));
                RaisePropertyChanged(nameof(ChangePareaItem));
                RaisePropertyChanged(nameof(PiatoItemCommand));
                RaisePropertyChanged(nameof(ChangePiatoItem));
                RaisePropertyChanged(nameof(ChangeQntItem));
                RaisePropertyChanged(nameof(EditingItem));
            }
        }

        /// <summary>
        /// Quantity for the next product. CreateCartItemFromProduct copies it into a new line, and
        /// many navigation steps put it back to 1.
        /// </summary>
        private decimal _currentQnt;
        public decimal CurrentQnt
        {
            get
            {
                return _currentQnt;
            }
            set
            {
                if (decimal.Equals(_currentQnt, value))
                    return;

                _currentQnt = value;
                RaisePropertyChanged(nameof(ChangeQntItem));
                RaisePropertyChanged(nameof(CurrentQnt));
            }
        }

        /// <summary>
        /// Digits typed on the page keypad. PLUCommand reads them as a product code and
        /// KeyboardXCommand reads them as a quantity, and each clears them when done.
        /// </summary>
        private string _keyboardText;
        public string KeyboardText
        {
            get
            {
                return _keyboardText;
            }
            set
            {
                if (string.Equals(_keyboardText, value, StringComparison.Ordinal))
                    return;

                _keyboardText = value;
                // KeyboardXCommand is rebuilt on each read, so it is raised with the text.
                RaisePropertyChanged(nameof(KeyboardXCommand));
                RaisePropertyChanged(nameof(KeyboardText));
            }
        }

        CategoryVM _currentSelectedCategory;
        /// <summary>
        /// Category whose products are shown. PLUCommand and the product commands also set it from
        /// storage when a product comes from another category.
        /// </summary>
        public CategoryVM CurrentSelectedCategory
        {
            get
            {
                return _currentSelectedCategory;
            }
            set
            {
                if (Equals(_currentSelectedCategory, value))
                    return;

                _currentSelectedCategory = value;
                RaisePropertyChanged(nameof(CurrentSelectedCategory));

                //Selected
                Categories.ForEach(x => x.IsSelected = false);
                _currentSelectedCategory.IsSelected = true;
            }
        }

        /// <summary>
        /// Product last picked. Its UnitPrices entry for CurrentPricelistColumn gives the line's
        /// unit price.
        /// </summary>
        ProductViewModel _currentSelectedProduct;
        public ProductViewModel CurrentSelectedProduct
        {
            get
            {
                return _currentSelectedProduct;
            }
            set
            {
                if (Equals(_currentSelectedProduct, value))
                    return;

                _currentSelectedProduct = value;

                RaisePropertyChanged(nameof(CurrentSelectedProduct));

            }
        }

        CustomerCard _customerCard;
        /// <summary>
        /// Cleared by ResetOrder for each new order.
        /// </summary>
        public CustomerCard CustomerCard
        {
            get
            {
                return _customerCard;
            }
            set
            {
                if (Equals(_customerCard, value))
                    return;

                _customerCard = value;

                RaisePropertyChanged(nameof(CustomerCard));
            }
        }

        List<CategoryVM> _categories;
        /// <summary>
        /// Categories of the level being browsed, sorted by order and replaced as a whole by
        /// SetCategoriesAsync.
        /// </summary>
        public List<CategoryVM> Categories
        {
            get
            {
                return _categories;
            }
            set
            {
                if (Equals(_categories, value))
                    return;

                _categories = value;

                RaisePropertyChanged(nameof(Categories));
            }
        }

        List<ProductViewModel> _currentItems;
        /// <summary>
        /// Products of the open category after LoadItemsByGroup has filtered them, sorted them and
        /// set their stock status.
        /// </summary>
        public List<ProductViewModel> CurrentItems
        {
            get
            {
                return _currentItems;
            }
            set
            {
                if (Equals(_currentItems, value))
                    return;

                _currentItems = value;
                RaisePropertyChanged(nameof(CurrentItems));
            }
        }

        string _currentPricelistColumn;
        /// <summary>
        /// Price column that UnitPrices entries are matched on. It is null after ResetOrder until
        /// it is asked again. ReviewItemChangeQntCommand expects "timhm" followed by a number, e.g.
        /// "timhm2" gives price list 2.
        /// </summary>
        public string CurrentPricelistColumn
        {
            get
            {
                return _currentPricelistColumn;
            }
            set
            {
                if (string.Equals(_currentPricelistColumn, value, StringComparison.Ordinal))
                    return;

                _currentPricelistColumn = value;
                RaisePropertyChanged(nameof(CurrentPricelistColumn));
            }
        }

        ExtrasPageModel _extrasPage;
        /// <summary>
        /// Extras page model resolved in Init. It shows and clears the modifiers of EditingItem.
        /// </summary>
        public ExtrasPageModel Extras
        {
            get
            {
                return _extrasPage;
            }
            set
            {
                if (Equals(_extrasPage, value))
                    return;

                _extrasPage = value;
                RaisePropertyChanged(nameof(Extras));
            }
        }

        List<ProductSearchResult> _productSearchResults;
        public List<ProductSearchResult> ProductSearchResults
        {
            get
            {
                return _productSearchResults;
            }
            set
            {
                if (Equals(_productSearchResults, value))
                    return;

                _productSearchResults = value;
                RaisePropertyChanged(nameof(ProductSearchResults));
            }
        }

        string _productSearchText;
        public string ProductSearchText
        {
            get
            {
                return _productSearchText;
            }
            set
            {
                if (string.Equals(_productSearchText, value, StringComparison.Ordinal))
                    return;

                _productSearchText = value;
                RaisePropertyChanged(nameof(ProductSearchText));
            }
        }

        ICommand _goBack;
        /// <summary>
        /// The commands from here to RemoveEditingItemCommand are assigned once in the constructor.
        /// The getter-only commands further down build a new Command on each read.
        /// </summary>
        public ICommand GoBack
        {
            get
            {
                return _goBack;
            }
            set
            {
                if (Equals(_goBack, value))
                    return;

                _goBack = value;
                RaisePropertyChanged(nameof(GoBack));
            }
        }

        ICommand _showExtrasComm;
        public ICommand ShowExtrasComm
        {
            get
            {
                return _showExtrasComm;
            }
            set
            {
                if (Equals(_showExtrasComm, value))
                    return;

                _showExtrasComm = value;
                RaisePropertyChanged(nameof(ShowExtrasComm));
            }
        }

        ICommand _showReviewCommand;
        public ICommand ShowReviewCommand
        {
            get
            {
                return _showReviewCommand;
            }
            set
            {
                if (Equals(_showReviewCommand, value))
                    return;

                _showReviewCommand = value;
                RaisePropertyChanged(nameof(ShowReviewCommand));
            }
        }

        ICommand _addItemCommand;
        public ICommand AddItemCommand
        {
            get
            {
                return _addItemCommand;
            }
            set
            {
                if (Equals(_addItemCommand, value))
                    return;

                _addItemCommand = value;
                RaisePropertyChanged(nameof(AddItemCommand));
            }
        }

        ICommand _sendOrderCommand;
        public ICommand SendOrderCommand
        {
            get
            {
                return _sendOrderCommand;
            }
            set
            {
                if (Equals(_sendOrderCommand, value))
                    return;

                _sendOrderCommand = value;
                RaisePropertyChanged(nameof(SendOrderCommand));
            }
        }


        ICommand _qntItemCommand;
        public ICommand QntItemCommand
        {
            get
            {
                return _qntItemCommand;
            }
            set
            {
                if (Equals(_qntItemCommand, value))
                    return;

                _qntItemCommand = value;
                RaisePropertyChanged(nameof(QntItemCommand));
            }
        }

        ICommand _removeEditingItemCommand;

        public ICommand RemoveEditingItemCommand
        {
            get
            {
                return _removeEditingItemCommand;
            }
            set
            {
                if (Equals(_removeEditingItemCommand, value))
                    return;

                _removeEditingItemCommand = value;
                RaisePropertyChanged(nameof(RemoveEditingItemCommand));
            }
        }

        /// <summary>
        /// The toolkit generator exposes this as PopPageCommand. It closes the page through
        /// FreshMvvm and passes no data back.
        /// </summary>
        [RelayCommand]
        public async Task PopPageAsync()
        {
            await PopPageModel(null, true, false);
        }

        // ---------------------------------------------
        #endregion

        OrderViewModes _orderViewMode;
        /// <summary>
        /// Chosen once by setOrderViewMode in the constructor.
        /// </summary>
        public OrderViewModes OrderViewMode
        {
            get
            {
                return _orderViewMode;
            }
            set
            {
                if (_orderViewMode == value)
                    return;

                _orderViewMode = value;
                // These visibility properties are computed from the mode and have no field of
                // their own, so the setter raises them.
                RaisePropertyChanged(nameof(IsSendOrderButtonVisible));
                RaisePropertyChanged(nameof(IsReviewButtonVisible));
                RaisePropertyChanged(nameof(IsAddItemButtonVisible));
                RaisePropertyChanged(nameof(KeyboardXCommand));

                RaisePropertyChanged(nameof(OrderViewMode));
            }
        }


        /// <summary>
        /// The four panel flags below are written only by EnsureElementVisible.
        /// </summary>
        bool _isCategoriesVisible;
        public bool IsCategoriesVisible
        {
            get
            {
                return _isCategoriesVisible;
            }
            set
            {
                if (_isCategoriesVisible == value)
                    return;

                _isCategoriesVisible = value;
                RaisePropertyChanged(nameof(IsCategoriesVisible));
            }
        }

        bool _isItemsVisible;
        public bool IsItemsVisible
        {
            get
            {
                return _isItemsVisible;
            }
            set
            {
                if (_isItemsVisible == value)
                    return;

                _isItemsVisible = value;
                RaisePropertyChanged(nameof(IsItemsVisible));
            }
        }

        bool _isReviewVisible;
        public bool IsReviewVisible
        {
            get
            {
                return _isReviewVisible;
            }
            set
            {
                if (_isReviewVisible == value)
                    return;

                _isReviewVisible = value;
                RaisePropertyChanged(nameof(IsReviewVisible));
            }
        }

        bool _isExtrasVisible;
        public bool IsExtrasVisible
        {
            get
            {
                return _isExtrasVisible;
            }
            set
            {
                if (_isExtrasVisible == value)
                    return;

                _isExtrasVisible = value;
                RaisePropertyChanged(nameof(IsExtrasVisible));
            }
        }

        /// <summary>
        /// Set true in the constructor and not changed anywhere else in this class.
        /// </summary>
        bool _visibleRemovedButton;
        public bool VisibleRemovedButton
        {
            get
            {
                return _visibleRemovedButton;
            }
            set
            {
                if (_visibleRemovedButton == value)
                    return;

                _visibleRemovedButton = value;
                RaisePropertyChanged(nameof(VisibleRemovedButton));
            }
        }

        bool _isDeleteVisiblePortraitMode;
        /// <summary>
        /// Shown in OneView review and hidden in SplitView review, and set back to true each time
        /// the page appears.
        /// </summary>
        public bool IsDeleteVisiblePortraitMode
        {
            get
            {
                return _isDeleteVisiblePortraitMode;
            }
            set
            {
                if (_isDeleteVisiblePortraitMode == value)
                    return;

                _isDeleteVisiblePortraitMode = value;
                // PiatoPareaColumnSpan is derived from this flag, so it is raised here too.
                RaisePropertyChanged(nameof(PiatoPareaColumnSpan));

                RaisePropertyChanged(nameof(IsDeleteVisiblePortraitMode));
            }
        }
        bool _isProductPriceVisible;
        /// <summary>
        /// Cleared in the SplitView review and landscape extras-review layouts, and set again by
        /// the extras views and on appearing.
        /// </summary>
        public bool IsProductPriceVisible
        {
            get
            {
                return _isProductPriceVisible;
            }
            set
            {
                if (_isProductPriceVisible == value)
                    return;

                _isProductPriceVisible = value;
                RaisePropertyChanged(nameof(IsProductPriceVisible));
            }
        }

        /// <summary>
        /// Gives 1 while the portrait delete button is visible and 2 otherwise. It changes only
        /// through the IsDeleteVisiblePortraitMode setter.
        /// </summary>
        public int PiatoPareaColumnSpan
        {
            get
            {
                return IsDeleteVisiblePortraitMode ? 1 : 2;
            }
        }

        /// <summary>
        /// Read from the logged-in user each time it is read. No change is raised for it.
        /// </summary>
        public bool HasUserAccessForCustomDiscounts { get { return App.Model.LoggedInUser.Access.CUSTOM_EKPTOSEIS; } }


        /// <summary>
        /// True while browsing below the root. GoBackCommand in OneView uses it to climb one level
        /// before doing anything else.
        /// </summary>
        public bool IsSubCategorySelected { get { return ParentCategory != null; } }

        CategoryModel _parentCategory;
        /// <summary>
        /// Parent of the shown categories, null at the root. SetCategoriesAsync sets it when it
        /// loads a level.
        /// </summary>
        public CategoryModel ParentCategory
        {
            get
            {
                return _parentCategory;
            }
            set
            {
                if (Equals(_parentCategory, value))
                    return;

                _parentCategory = value;
                RaisePropertyChanged(nameof(IsSubCategorySelected));
                RaisePropertyChanged(nameof(ParentCategory));
            }
        }

        /// <summary>
        /// Send and review buttons show only in OneView and SplitView.
        /// </summary>
        public bool IsSendOrderButtonVisible
        {
            get
            {
                return OrderViewMode == OrderViewModes.OneView || OrderViewMode == OrderViewModes.SplitView;
            }
        }

        public bool IsReviewButtonVisible
        {
            get
            {
                return OrderViewMode == OrderViewModes.OneView || OrderViewMode == OrderViewModes.SplitView;
            }
        }

        public bool IsExtrasButtonVisible
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Example: in OneView on the Extras panel with auto-add off it is true. With auto-add on
        /// the line is already in the cart, so it is false. EnsureElementVisible raises it because
        /// it depends on _currentViewElement.
        /// </summary>
        public bool IsAddItemButtonVisible
        {
            get
            {
                return (OrderViewMode == OrderViewModes.OneView || OrderViewMode == OrderViewModes.SplitView) 
                    && _currentViewElement == OrderPageModel.ViewElement.Extras 
                    && !autoAddOrderItemSetting;
            }
        }


        decimal _orderSum;
        /// <summary>
        /// Sum of VirtualPrice over OrderItems, kept up to date by CalculateSums.
        /// </summary>
        public decimal OrderSum
        {
            get
            {
                return _orderSum;
            }
            set
            {
                if (decimal.Equals(_orderSum, value))
                    return;

                _orderSum = value;
                // KerasmaPosoCommand turns an amount into a percentage of this sum, so it is
                // raised with it.
                RaisePropertyChanged(nameof(KerasmaPosoCommand));
                RaisePropertyChanged(nameof(OrderSum));
            }
        }

        bool _isWorking;
        /// <summary>
        /// True for the whole of SendOrderCommandExcecute, including its retry prompts.
        /// </summary>
        public bool IsWorking
        {
            get
            {
                return _isWorking;
            }
            set
            {
                if (_isWorking == value)
                    return;

                _isWorking = value;
                RaisePropertyChanged(nameof(IsWorking));
            }
        }

        byte _currentPAREA;
        /// <summary>
        /// Reset on each appearing from DefaultPAREASetting. New lines copy it, and the PAREA
        /// commands raise it and write it into EditingItem.
        /// </summary>
        public byte CurrentPAREA
        {
            get
            {
                return _currentPAREA;
            }
            set
            {
                if (_currentPAREA == value)
                    return;

                _currentPAREA = value;
                RaisePropertyChanged(nameof(PareaItemCommand));
                RaisePropertyChanged(nameof(ChangePareaItem));
                RaisePropertyChanged(nameof(CurrentPAREA));
            }
        }

        byte _currentPIATO;
        /// <summary>
        /// Taken from the chosen category's Piato and copied into each new line.
        /// </summary>
        public byte CurrentPIATO
        {
            get
            {
                return _currentPIATO;
            }
            set
            {
                if (_currentPIATO == value)
                    return;

                _currentPIATO = value;
                RaisePropertyChanged(nameof(PiatoItemCommand));
                RaisePropertyChanged(nameof(ChangePiatoItem));
                RaisePropertyChanged(nameof(CurrentPIATO));
            }
        }

        decimal _discount;
        /// <summary>
        /// Last value typed in a discount popup. KerasmaPosostoCommand reads it as a percent and
        /// KerasmaPosoCommand as an amount.
        /// </summary>
        decimal Discount
        {
            get
            {
                return _discount;
            }
            set
            {
                if (decimal.Equals(_discount, value))
                    return;

                _discount = value;

                RaisePropertyChanged(nameof(KerasmaPosostoCommand));
                RaisePropertyChanged(nameof(KerasmaPosoCommand));
                RaisePropertyChanged(nameof(Discount));
            }
        }


        private string _custDiscount;
        string custDiscount
        {
            get
            {
                return _custDiscount;
            }
            set
            {
                if (string.Equals(_custDiscount, value, StringComparison.Ordinal))
                    return;

                _custDiscount = value;
                RaisePropertyChanged(nameof(custDiscount));
            }
        }

        string _orderComments;
        /// <summary>
        /// Sent with the order in ParagExtraField and cleared by ResetOrder. SetOrderCommentsAsync
        /// sets it.
        /// </summary>
        public string OrderComments
        {
            get
            {
                return _orderComments;
            }
            set
            {
                if (string.Equals(_orderComments, value, StringComparison.Ordinal))
                    return;

                _orderComments = value;
                RaisePropertyChanged(nameof(OrderComments));
            }
        }

        string _discountPerig;
        public string DiscountPerig
        {
            get
            {
                return _discountPerig;
            }
            set
            {
                if (string.Equals(_discountPerig, value, StringComparison.Ordinal))
                    return;

                _discountPerig = value;
                RaisePropertyChanged(nameof(HasDiscount));
                RaisePropertyChanged(nameof(DiscountPerig));
            }
        }

        public bool HasDiscount
        {
            get
            {
                // A null or empty value gives false, because a null length compared with 0 is
                // false.
                return DiscountPerig?.Length > 0;
            }
        }

        /// <summary>
        /// Read once in the constructor. When true, AddEditingItemToCartAsync leaves EditingItem in
        /// place after adding it, and the manual add command and button are disabled.
        /// </summary>
        public bool autoAddOrderItemSetting;


        /// <summary>
        /// Null until the prompt from PromptForATOMA is answered; an answer that is not a number is
        /// stored as 0. While it is not null it is sent as OpenIfClosedAtoma and the prompt is not
        /// shown again. ResetOrder sets it back to null.
        /// </summary>
        short? Atoma;


        /// <summary>
        /// Time of the last SplitView back tap. A second tap within 600 ms leaves the page.
        /// </summary>
        DateTime lastGoBackTap = DateTime.Now;


        /// <summary>
        /// Written by EnsureElementVisible before each switch.
        /// </summary>
        ViewElement _prevViewElement;
        /// <summary>
        /// The panel state last set by EnsureElementVisible. It is a plain field and raises no
        /// change.
        /// </summary>
        public ViewElement _currentViewElement;


        /// <summary>
        /// Sent as OrderGuid. A new one is made at construction and by ResetOrder, and it stays the
        /// same through retries, so each resend of one order carries the same guid.
        /// </summary>
        string CurrentOrderGuid;


        /// <summary>
        /// Dependencies come from the container. Settings are read here, the commands are built,
        /// the cart is created and its handlers are attached.
        /// </summary>
        public OrderPageModel(IDataStorageService dataStorageService, ProductStockService productStockService, PricelistService pricelistService)
        {
            _dataStorageService = dataStorageService;
            this.productStockService = productStockService;
            this.pricelistService = pricelistService;

            // autoAddOrderItemSetting must be set before the AddItemCommand can-execute check and
            // IsAddItemButtonVisible are evaluated.
            autoAddOrderItemSetting = App.Model.AppSettings.AutoAddOrderItemSetting;

            setOrderViewMode();

            OrderItems = new FullyObservableCollection<IExtraItemViewModel>();
            CurrentItems = new List<ProductViewModel>();

            GoBack = new Command(GoBackCommand);
            ShowExtrasComm = new Command(ShowExtrasCommand);
            // Review and send are enabled only while the cart has lines.
            // OrderItems_CollectionChanged refreshes these checks.
            ShowReviewCommand = new Command(ShowReviewCommandExecute, () => { return OrderItems.Count > 0; });
            AddItemCommand = new Command(async () =>
            {
                await AddEditingItemToCartAsync();

            }, () => { return !autoAddOrderItemSetting && (OrderViewMode == OrderViewModes.OneView || OrderViewMode == OrderViewModes.SplitView); });

            SendOrderCommand = new Command(SendOrderCommandExcecute, () => { return OrderItems.Count > 0; });
            // Each tap adds 1 to CurrentQnt and copies it into the line being edited, if there is
            // one.
            QntItemCommand = new Command(() => { CurrentQnt += 1M; if (EditingItem != null) EditingItem.Qnt = CurrentQnt; });

            RemoveEditingItemCommand = new Command(RemoveEditingItemCommandExcecute);

            // Guid for the first order. ResetOrder replaces it in Init.
            CurrentOrderGuid = Guid.NewGuid().ToString();
            CurrentQnt = 1;
            // The setting is cast to byte. The same cast is repeated in ViewIsAppearing.
            CurrentPAREA = (byte)App.Model.AppSettings.DefaultPAREASetting;
            // Attached to this collection instance so that later adds, removals and line edits
            // recalculate OrderSum and refresh the commands.
            OrderItems.CollectionChanged += OrderItems_CollectionChanged;
            OrderItems.ItemPropertyChanged += OrderItems_ItemPropertyChanged;
            VisibleRemovedButton = true;
            IsDeleteVisiblePortraitMode = true;
            IsProductPriceVisible = true;
            KeyboardText = "";
        }

        /// <summary>
        /// Accepts a table id, a TableViewModel, or anything else, which clears Table. An id not
        /// found in App.Model.Tables leaves Table as it was. Extras is resolved before ResetOrder
        /// so that a new order starts with a ready extras page model.
        /// </summary>
        public override void Init(object initData)
        {
            Extras = ResolvePageModel<ExtrasPageModel>();

            base.Init(initData);

            if (initData is int)
            {
                var tableId = (int)initData;
                if (App.Model.Tables.TryGetValue(tableId, out TableViewModel table))
                    Table = table;
            }
            else
            {
                if (initData is TableViewModel)
                {
                    Table = (TableViewModel)initData;
                }
                else
                {
                    Table = null;
                }
            }

            // Every Init starts an empty order with a new guid, shown at the Groups panel.
            ResetOrder();
        }

        /// <summary>
        /// Runs on every appearing, including a return from a popup. It resets the per-visit state,
        /// asks for Atoma when it should, loads the price column and categories, and puts back the
        /// quantity of the line being edited.
        /// </summary>
        protected override async void ViewIsAppearing()
        {
            //Reset things
            CurrentPAREA = (byte)App.Model.AppSettings.DefaultPAREASetting;
            IsDeleteVisiblePortraitMode = true;
            IsProductPriceVisible = true;
            KeyboardText = "";

            // Asks only when the setting is on, the table is FREE and no answer has been given for
            // this order. The prompt is dispatched so that the rest of the method continues
            // without waiting.
            if (App.Model.AppSettings.AskForPeopleSetting && Table != null && Table.State == enumFREE.FREE && Atoma == null)
                Dispatch(async () => await PromptForATOMA());

            // Asked again on every appearing, so a change of Table or ProgramType is picked up.
            CurrentPricelistColumn = await pricelistService.GetCurrentPricelistAsync(ProgramType, Table);


            // Categories are loaded only the first time. Later visits keep the level the user was
            // on and only clear the highlight.
            if (Categories == null || Categories.Count == 0)
                await SetCategoriesAsync();

            if (Categories != null)
                Categories.ForEach(x => x.IsSelected = false);

            // A popup may have changed the line's quantity, so CurrentQnt is synced back from it.
            if (EditingItem != null)
            {
                CurrentQnt = EditingItem.Qnt;
            }
        }

        /// <summary>
        /// Opens an integer popup. Its command stores the answer in Atoma, and an answer such as
        /// "abc" or "70000" that does not parse as short is stored as 0.
        /// </summary>
        async Task PromptForATOMA()
        {
            PopUpModel pop = new PopUpModel()
            {
                TitlePage = L10n.Localize("PeopleCount"),
                typeKeyboard = PopUpModel.InputType.Integer,
                ExecutedCommand = new Command<PopUpModel>((m) =>
                {
                    if (short.TryParse(m.ObjectValue, out short am))
                    {
                        Atoma = am;
                    }
                    else
                    {
                        Atoma = 0;
                    }
                }),
                ObjectType = PopUpModel.InputType.Integer,
            };
            await PushPageModel<PopUpPageModel>(pop, false);
        }

        /// <summary>
        /// Runs after any add, removal or Clear. It recalculates OrderSum, raises LastItem and
        /// refreshes whether review and send can run.
        /// </summary>
        private void OrderItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CalculateSums();
            RaisePropertyChanged(nameof(LastItem));
            (ShowReviewCommand as Command).ChangeCanExecute();
            (SendOrderCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Runs when a line reports a property change such as Qnt, so OrderSum follows edits made
        /// inside the cart.
        /// </summary>
        private void OrderItems_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            CalculateSums();
        }

        #region Functionallity



        /// <summary>
        /// With a parent, loads that category's children and makes it ParentCategory. Without one,
        /// loads the root level and clears ParentCategory. Any failure is caught and leaves
        /// Categories as it was.
        /// </summary>
        protected virtual async Task SetCategoriesAsync(CategoryModel onlyForParent = null)
        {
            try
            {
                IEnumerable<CategoryModel> groups = default;

                if (onlyForParent != null)
                {
                    ParentCategory = onlyForParent;
                    groups = await _dataStorageService.GetCategoriesOfParentAsync(onlyForParent.Id);
                }
                else
                {
                    if (ParentCategory != null)
                        ParentCategory = null;
                    groups = await _dataStorageService.GetCategoriesOfParentAsync();
                }

                // Sorted by order before mapping, so the view shows the stored sequence.
                groups = groups.OrderBy(x => x.order);
                Categories = Mapper.MapCategoriesToViewModel(groups).ToList();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Maps ViewModeSetting 0, 1, 2 and 3 to the four modes. Any other value leaves the field
        /// default, OneView.
        /// </summary>
        private void setOrderViewMode()
        {
            if (App.Model.AppSettings.ViewModeSetting == 0)
                OrderViewMode = OrderViewModes.OneView; //single window
            else if (App.Model.AppSettings.ViewModeSetting == 1)
                OrderViewMode = OrderViewModes.SplitView; //analoges fils multiwindow
            else if (App.Model.AppSettings.ViewModeSetting == 2)
                OrderViewMode = OrderViewModes.FourSpitView; //multiwindow
            else if (App.Model.AppSettings.ViewModeSetting == 3)
                OrderViewMode = OrderViewModes.AutoByRotation;
        }

        /// <summary>
        /// Example: lines with VirtualPrice 4.50 and 12 give OrderSum 16.50. An empty cart gives 0.
        /// </summary>
        public void CalculateSums()
        {
            OrderSum = OrderItems.Select(x => x.VirtualPrice).Sum();
        }

        /// <summary>
        /// Records the previous and new element, then sets the four panel flags and related values
        /// for the current OrderViewMode. Groups and Items reset CurrentQnt to 1. Review, and Items
        /// in OneView, clear EditingItem.
        /// </summary>
        public void EnsureElementVisible(ViewElement element)
        {
            _prevViewElement = _currentViewElement;
            _currentViewElement = element;

            // Raised first because the add button depends on _currentViewElement, which has just
            // changed.
            RaisePropertyChanged(nameof(IsAddItemButtonVisible));

            if (element == ViewElement.Groups)
            {
                // A fresh pick starts at quantity 1. KeyboardXCommand relies on this running
                // before it sets the typed quantity.
                CurrentQnt = 1;
                if (OrderViewMode == OrderViewModes.OneView)
                {
                    IsCategoriesVisible = true;
                    IsReviewVisible = false;
                    IsItemsVisible = false;
                    IsExtrasVisible = false;
                }
                else if (OrderViewMode == OrderViewModes.SplitView)
                {
                    IsCategoriesVisible = true;
                    IsItemsVisible = true;
                    IsReviewVisible = false;
                    IsExtrasVisible = false;
                }

            }
            else if (element == ViewElement.Items)
            {
                CurrentQnt = 1;
                if (OrderViewMode == OrderViewModes.OneView)
                {
                    // Only in OneView does returning to the product list drop the line being
                    // edited.
                    EditingItem = null;
                    IsCategoriesVisible = false;
                    IsReviewVisible = false;
                    IsItemsVisible = true;
                    IsExtrasVisible = false;
                }
                else if (OrderViewMode == OrderViewModes.SplitView)
                {
                    IsCategoriesVisible = true;
                    IsItemsVisible = true;
                    IsReviewVisible = false;
                    IsExtrasVisible = false;
                }

            }
            else if (element == ViewElement.Review)
            {
                // Review clears EditingItem in every mode, so AddEditingItemToCartAsync run from
                // it only moves back to Groups.
                EditingItem = null;

                if (OrderViewMode == OrderViewModes.OneView)
                {
                    IsCategoriesVisible = false;
                    IsReviewVisible = true;
                    IsItemsVisible = false;
                    IsExtrasVisible = false;
                    IsDeleteVisiblePortraitMode = true;
                    IsProductPriceVisible = true;
                }
                else if (OrderViewMode == OrderViewModes.SplitView)
                {
                    IsCategoriesVisible = false;
                    IsItemsVisible = false;
                    IsReviewVisible = true;
                    IsExtrasVisible = false;
                    // SplitView review hides the delete button and prices, which also widens
                    // PiatoPareaColumnSpan to 2.
                    IsDeleteVisiblePortraitMode = false;
                    IsProductPriceVisible = false;
                }

            }
            else if (element == ViewElement.Extras)
            {
                if (OrderViewMode == OrderViewModes.OneView)
                {
                    IsCategoriesVisible = false;
                    IsReviewVisible = false;
                    IsItemsVisible = false;
                    IsExtrasVisible = true;
                    IsProductPriceVisible = true;
                }
                else if (OrderViewMode == OrderViewModes.SplitView)
                {
                    IsCategoriesVisible = true;
                    IsItemsVisible = false;
                    IsReviewVisible = false;
                    IsExtrasVisible = true;
                    IsProductPriceVisible = true;
                }
            }
            else if (element == ViewElement.ExtrasReviewPortrait)
            {
                IsCategoriesVisible = false;
                IsReviewVisible = false;
                IsItemsVisible = false;
                IsExtrasVisible = true;
                IsProductPriceVisible = true;
            }
            else if (element == ViewElement.ExtrasReviewLanscape)
            {
                if (OrderViewMode == OrderViewModes.OneView)
                {
                    IsCategoriesVisible = false;
                    IsReviewVisible = false;
                    IsItemsVisible = false;
                    IsExtrasVisible = true;
                }
                else if (OrderViewMode == OrderViewModes.SplitView)
                {
                    IsCategoriesVisible = false;
                    IsReviewVisible = true;
                    IsItemsVisible = false;
                    IsExtrasVisible = true;
                    IsProductPriceVisible = false;
                }
            }
        }

        /// <summary>
        /// Clears the cart and per-order state and returns to Groups. Clearing OrderItems raises
        /// CollectionChanged, so OrderSum and the command checks update.
        /// </summary>
        private void ResetOrder()
        {
            // Set to null so the next product pick asks the price service for the column again.
            CurrentPricelistColumn = null;
            EditingItem = null;
            OrderItems.Clear();
            CustomerCard = null;
            CurrentQnt = 1;
            Atoma = null;
            OrderComments = string.Empty; //Reset order comments
            EnsureElementVisible(ViewElement.Groups);
            CurrentOrderGuid = Guid.NewGuid().ToString();
            // The CurrentQnt setter skips equal values, so this raises it in case it was already
            // 1.
            RaisePropertyChanged(nameof(CurrentQnt));
        }

        /// <summary>
        /// Steps back through the panels. In OneView each element maps to the one before it. In
        /// SplitView the review and extras states go back, and from any other state a second tap
        /// within 600 ms pops the page. The extras modifier entry is hidden after any back step.
        /// </summary>
        private async void GoBackCommand()
        {
            if (OrderViewMode == OrderViewModes.OneView)
            {
                if (_currentViewElement == ViewElement.Groups)
                {
                    // CategoryUpTreeCommand is generated from CategoryUpTree and climbs one
                    // category level.
                    if (IsSubCategorySelected)
                        CategoryUpTreeCommand.Execute(null);
                    else if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                    }
                }
                else if (_currentViewElement == ViewElement.Items)
                    EnsureElementVisible(ViewElement.Groups);
                else if (_currentViewElement == ViewElement.Review)
                {
                    EditingItem = null;
                    EnsureElementVisible(ViewElement.Groups);
                }
                else if (_currentViewElement == ViewElement.Extras)
                {
                    // With the PLU keypad visible, going back from extras returns to Groups.
                    // Otherwise it returns to the product list.
                    if (App.Model.IsPluVisible)
                        EnsureElementVisible(ViewElement.Groups);
                    else
                        EnsureElementVisible(ViewElement.Items);
                }
                else if (_currentViewElement == ViewElement.ExtrasReviewLanscape)
                    EnsureElementVisible(ViewElement.Review);
                else if (_currentViewElement == ViewElement.ExtrasReviewPortrait)
                    EnsureElementVisible(ViewElement.Review);
                else if (DeviceInfo.Platform == DevicePlatform.Android)
                    await Toast.Make(L10n.Localize("PressAndHoldToGoBack"), CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            }
            else if (OrderViewMode == OrderViewModes.SplitView)
            {
                if (_currentViewElement == ViewElement.Review)
                    EnsureElementVisible(ViewElement.Groups);
                else if (_currentViewElement == ViewElement.Extras)
                    EnsureElementVisible(ViewElement.Items);
                else if (_currentViewElement == ViewElement.ExtrasReviewLanscape)
                    EnsureElementVisible(ViewElement.Groups);
                else if (_currentViewElement == ViewElement.ExtrasReviewPortrait)
                    EnsureElementVisible(ViewElement.Review);
                else
                {
                    // Example: taps at 0 ms and 400 ms pop the page. Taps 800 ms apart only record
                    // the time and show the toast again.
                    if (DateTime.Now.Subtract(lastGoBackTap).TotalMilliseconds < 600)
                        await PopPageModel(false, false, false);
                    lastGoBackTap = DateTime.Now;
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                        await Toast.Make(L10n.Localize("PressAndHoldToGoBack"), CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
                }
            }

            // Runs after every branch, so an open new-modifier entry is always closed on back.
            if (Extras?.IsNewModifierVisible == true)
            {
                Extras.IsNewModifierVisible = false;
            }
        }
        private void ShowExtrasCommand()
        {
            EnsureElementVisible(ViewElement.Extras);
        }

        /// <summary>
        /// True once the order is stored. A storage error is passed on, so the send's retry prompt
        /// shows it and the waiter is never told that an order was saved when it was not.
        /// </summary>
        private async Task<bool> PushFailedOrder(FailedOrderModel order)
        {
            if (order != null)
            {
                await _dataStorageService.AddFailedOrderAsync(order);

                var failedOrdersCount = await _dataStorageService.GetFailedOrdersCountAsync();
                App.Model.NumberFailedOrders = failedOrdersCount;
            }
            return order != null;
        }


        /// <summary>
        /// Works as a toggle: from any review state it acts as back, otherwise it opens Review.
        /// </summary>
        private void ShowReviewCommandExecute()
        {
            if (_currentViewElement == ViewElement.Review || _currentViewElement == ViewElement.ExtrasReviewLanscape || _currentViewElement == ViewElement.ExtrasReviewPortrait)
                GoBackCommand();
            else
                EnsureElementVisible(ViewElement.Review);
        }

        /// <summary>
        /// Menu lines are ignored entirely. A non-menu EditingItem gets a new guid and goes into
        /// the cart, unless a review state is current, in which case nothing is added and the view
        /// moves to Groups. With auto-add off, the page then goes back to the product list with
        /// quantity 1.
        /// </summary>
        public virtual Task AddEditingItemToCartAsync()
        {
            if (EditingItem == null || !EditingItem.IsMenu)
            {
                if (EditingItem != null && _currentViewElement != ViewElement.Review && _currentViewElement != ViewElement.ExtrasReviewLanscape && _currentViewElement != ViewElement.ExtrasReviewPortrait)
                {
                    // A new guid on each add keeps lines distinct even when the same product is
                    // added more than once.
                    EditingItem.guid = Guid.NewGuid().ToString();
                    OrderItems.Add(EditingItem);


                    // With auto-add on, EditingItem stays set, so the extras page keeps editing
                    // the line that was just added.
                    if (!autoAddOrderItemSetting)
                    {
                        EditingItem = null;
                        CurrentQnt = 1;
                        EnsureElementVisible(ViewElement.Items);
                    }
                }
                else if (_currentViewElement == ViewElement.Review || _currentViewElement == ViewElement.ExtrasReviewLanscape || _currentViewElement == ViewElement.ExtrasReviewPortrait)
                    EnsureElementVisible(ViewElement.Groups);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the cart and loops only to retry after an exception. A server reply of OK, a
        /// "$555" reply or any other reply ends the loop. A thrown exception asks whether to try
        /// again: yes waits 1.5 s and repeats the whole build and send, and no returns to root.
        /// </summary>
        public async void SendOrderCommandExcecute()
        {
            Exception exception;

            IsWorking = true;
            while (true)
            {
                try
                {
                    // Takes a snapshot of the cart. Cast throws for a line that is not an
                    // OrderItemViewModel, which leads to the retry prompt.
                    var orderItems = OrderItems
                        .ToArray()
                        .Cast<OrderItemViewModel>()
                        .ToArray();

                    foreach (var x in orderItems)
                    {
                        // Iterates over a copy so the live Extras collection can be changed during
                        // the loop. The removal changes the cart lines themselves, so a retry
                        // finds them already gone.
                        FullyObservableCollection<ExtraViewModel> Obs = new FullyObservableCollection<ExtraViewModel>(x?.Extras);
                        for (int i = 0; i < Obs.Count; i++)
                        {
                            // Drops extras that are checked, marked ChkDef, have no Modif text and
                            // a quantity of 1. Any extra with a modifier or another quantity is
                            // sent.
                            if (Obs[i].IsChecked && Obs[i].ChkDef && String.IsNullOrEmpty(Obs[i].Modif) && Obs[i].Qnt == 1)
                            {
                                x?.Extras.Remove(Obs[i]);
                            }
                        }
                    }


                    // The models are paired with orderItems by index below, so both arrays keep
                    // the cart order.
                    var orderItemModels = OrderItemViewModel
                        .ToParagItemModel(orderItems)
                        .ToArray();

                    for (int i = 0; i < orderItemModels.Length; i++)
                    {
                        orderItemModels[i].AxiaEkpt = orderItems[i].AxiaEkpt;
                        // Example: a line with VirtualPrice 12 and Qnt 3 is sent with TIMHM 4.
                        orderItemModels[i].TIMHM = orderItems[i].VirtualPrice / orderItems[i].Qnt;
                    }

                    // lAskForYpoloipo starts true. The confirmed resend after a "$555" reply sets
                    // it false.
                    var extrainfo = new ParagExtraField
                    {
                        lAskForYpoloipo = true,
                        lPrint = true,
                        sHardwareId = App.Model.HardwareId,
                        OrderGuid = CurrentOrderGuid,
                        SelfPrint = App.Model.UseLocalPrinter,
                        OrderComments = OrderComments,

                    };


                    if (Atoma != null)
                        extrainfo.OpenIfClosedAtoma = Atoma.Value;

                    // Asked again on each retry, because it is inside the loop. Yes prints now and
                    // no prints later.
                    if (App.Model.AppSettings.AskReceiptSetting)
                    {
                        bool logARIASMOS = await DisplayAlert("", L10n.Localize("Receipt"), L10n.Localize("PrintReceipt_Now"), L10n.Localize("PrintReceipt_Later"));
                        extrainfo.LOGARIASMOS = logARIASMOS;
                    }

                    // Built before sending so the same data can be stored if the server rejects
                    // it. The time is formatted and parsed back, which keeps only whole seconds.
                    var ord = new FailedOrderModel()
                    {
                        idUSER = App.Model.LoggedInUser.id,
                        iStation = App.Model.Station.stationid,
                        idTRAP = Table.Id,
                        itms = orderItemModels.ToList(),
                        extraInfos = extrainfo,
                        time = DateTime.ParseExact(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
                    };

                    var resp = await App.Model.Proxy.DoParag2Async(Table.Id, orderItemModels.ToList(), extrainfo);
                    // Every reply, including a retry's, is handed to the cloud print helper before
                    // it is checked.
                    await CloudPrintHelper.HandleKReply(resp);


                    // A null response is not OK and does not match "$555", so it falls to the
                    // final else.
                    if (resp?.IsReplyOK == true)
                    {
                        // With the local printer in ReceiptOnOrderMode 2 with DEPALocalPrinter, a
                        // reply that brings no print jobs waits for them before the page closes.
                        if (App.Model.UseLocalPrinter && App.Model.AppSettings.ReceiptOnOrderMode == 2 && App.Model.AppSettings.DEPALocalPrinter)
                        {
                            if (resp.PrintJobs == null || resp.PrintJobs?.Length == 0)
                                await CloudPrintHelper.WaitForPrintJobsAsync();
                        }
                        await PopToRoot(false);
                        await Toast.Make(L10n.Localize("OrderSendOk"), CommunityToolkit.Maui.Core.ToastDuration.Short).Show();

                    }
                    else if (resp?.Err.StartsWith("$555") == true)
                    {
                        //555,idAPOTH,Qnt,idAPOTH,Qnt, idAPOTH, Qnt

                        string[] elem = ("," + resp.Err.Substring(5)).Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

                        StringBuilder outmsg = new StringBuilder();
                        for (int i = 0; i < elem.Length; i = i + 2)
                        {
                            int idApoth = int.Parse(elem[i]);
                            // The first cart line with that product id names the row. Ids with no
                            // matching line are left out of the message.
                            IExtraItemViewModel ipip = OrderItems.Where(x => x.idAPOTH == idApoth).FirstOrDefault();
                            if (ipip != null)
                                outmsg.AppendFormat("{0} {1}\r\n", ipip.Description, elem[i + 1]);
                        }

                        string q = $"{L10n.Localize("Remaining")} \r\n{outmsg}\r\n{L10n.Localize("ShouldSendOrder")}";

                        var ask = await DisplayAlert(L10n.Localize("Confirm"), q, "OK", "Cancel");
                        // On cancel nothing else runs: the loop ends, the page stays open and the
                        // cart is kept.
                        if (ask)
                        {
                            extrainfo.lAskForYpoloipo = false;

                            //Send again order.
                            resp = await App.Model.Proxy.DoParag2Async(Table.Id, orderItemModels.ToList(), extrainfo);
                            await CloudPrintHelper.HandleKReply(resp);

                            if (resp?.IsReplyOK == true)
                            {
                                await PopToRoot(false);
                                await Toast.Make(L10n.Localize("OrderSendOk"), CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
                            }
                            else
                            {
                                // A rejected resend is stored as a failed order, the user is told,
                                // and the page returns to root.
                                Vibration.Vibrate(2000);
                                await PushFailedOrder(ord);

                                await DisplayAlert("QUATETRO", resp?.Err + "." + L10n.Localize("Order_TheOrderSavedAndSendLater") + ".", L10n.Localize("OK"));
                                await PopToRoot(false);

                            }

                        }

                    }
                    else
                    {
                        // Any other reply, or a null one, vibrates, stores the order for a later
                        // send, shows the error text and returns to root.
                        Vibration.Vibrate(2000);
                        await PushFailedOrder(ord);

                        await DisplayAlert("QUATETRO", resp?.Err + "." + L10n.Localize("Order_TheOrderSavedAndSendLater") + ".", L10n.Localize("OK"));

                        await PopToRoot(false);

                    }

                    // Reached after every reply branch, so only an exception leads to the retry
                    // prompt.
                    break;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                // TryAgain waits 1.5 s and loops. Cancel returns to root and drops the unsent
                // cart.
                if (await DisplayAlert("QUATETRO", L10n.Localize("SendOrderFailed"), L10n.Localize("TryAgain"), L10n.Localize("Cancel")))
                {
                    await Task.Delay(1500);
                    continue;
                }
                await PopToRoot(false);
                break;
            }
            IsWorking = false;
        }

        public async Task ShowExtrasAsync()
        {
            // Delegates to the extras page model for the line being edited.
            await Extras.ShowExtrasAsync(EditingItem);
        }

        /// <summary>
        /// A null parameter removes EditingItem. Otherwise the bound line is removed. An empty cart
        /// then moves to Items and a non-empty one to Review. When there is no line to remove, an
        /// alert is shown.
        /// </summary>
        public async void RemoveEditingItemCommandExcecute(object o)
        {
            IExtraItemViewModel item;
            if (o == null)
                item = EditingItem;
            else
                item = o as IExtraItemViewModel;

            if (item != null)
            {
                OrderItems.Remove(item);
                CurrentQnt = 1;
                if (OrderItems?.Count == 0)
                {
                    EnsureElementVisible(ViewElement.Items);
                }
                else
                {
                    EnsureElementVisible(ViewElement.Review);
                }
            }
            else
            {
                await DisplayAlert(L10n.Localize("DeleteFailed"), L10n.Localize("NoItemSelected"), "OK");
            }
        }

        /// <summary>
        /// Each tap adds 1 to CurrentPAREA and applies it to the line being edited.
        /// </summary>
        public ICommand PareaItemCommand
        {
            get
            {
                return new Command(() =>
                {
                    CurrentPAREA += 1;
                    if (EditingItem != null)
                        EditingItem.Parea = CurrentPAREA;
                });
            }
        }

        /// <summary>
        /// A long press opens an integer popup whose answer goes through ChangePareaItem.
        /// </summary>
        public ICommand LongPressParea
        {
            get
            {
                return new Command(async () =>
                {
                    PopUpModel pop = new PopUpModel()
                    {
                        TitlePage = L10n.Localize("PopUp_Parea"),
                        typeKeyboard = PopUpModel.InputType.Integer,
                        ExecutedCommand =  ChangePareaItem,
                        ItemParameter = null,
                        ObjectType = PopUpModel.InputType.Integer,
                    };
                    await PushPageModel<PopUpPageModel>(pop, true);
                });
            }
        }

        /// <summary>
        /// Only values that parse as byte, 0 to 255, are applied. Text such as "300" or "" changes
        /// nothing.
        /// </summary>
        public ICommand ChangePareaItem
        {
            get
            {
                return new Command(o =>
                {
                    if (byte.TryParse((o as PopUpModel).ObjectValue, out byte pareaItem))
                    {
                        CurrentPAREA = pareaItem;
                        if (EditingItem != null)
                            EditingItem.Parea = CurrentPAREA;
                    }
                });
            }
        }

        /// <summary>
        /// Adds 1 to CurrentPIATO and raises PIATO on the edited line itself, so that the line's
        /// own bindings refresh.
        /// </summary>
        public ICommand PiatoItemCommand
        {
            get
            {
                return new Command(() =>
                {
                    CurrentPIATO += 1;
                    if (EditingItem != null)
                    {
                        EditingItem.PIATO = CurrentPIATO;
                        EditingItem.RaisePropertyChanged(nameof(EditingItem.PIATO));
                    }
                });
            }
        }

        /// <summary>
        /// A long press opens an integer popup whose answer goes through ChangePiatoItem.
        /// </summary>
        public ICommand LongPressPiato
        {
            get
            {
                return new Command(async () =>
                {
                    PopUpModel pop = new PopUpModel()
                    {
                        TitlePage = L10n.Localize("PopUp_Piato"),
                        typeKeyboard = PopUpModel.InputType.Integer,
                        ExecutedCommand = ChangePiatoItem,
                        ItemParameter = null,
                        ObjectType = PopUpModel.InputType.Integer,
                    };
                    await PushPageModel<PopUpPageModel>(pop, true);
                });
            }
        }

        public ICommand ChangePiatoItem
        {
            get
            {
                return new Command(o =>
                {
                    PopUpModel item = (o as PopUpModel);
                    // byte.Parse throws on input that is not a number or above 255, and the popup's
                    // OK catches it, so the course stays as it was and the popup stays open.
                    CurrentPIATO = byte.Parse(item.ObjectValue);
                    if (EditingItem != null)
                    {
                        EditingItem.PIATO = CurrentPIATO;
                        EditingItem.RaisePropertyChanged(nameof(EditingItem.PIATO));
                    }
                });
            }
        }

        /// <summary>
        /// A long press opens a decimal popup whose answer goes through ChangeQntItem.
        /// </summary>
        public ICommand LongPressQnt
        {
            get
            {
                return new Command(async () =>
                {
                    PopUpModel pop = new PopUpModel()
                    {
                        TitlePage = L10n.Localize("PopUp_Quantity"),
                        typeKeyboard = PopUpModel.InputType.Decimal,
                        ExecutedCommand = ChangeQntItem,
                        ItemParameter = null,
                        ObjectType = PopUpModel.InputType.Decimal,
                    };
                    await PushPageModel<PopUpPageModel>(pop, true);
                });
            }
        }


        /// <summary>
        /// Looks up KeyboardText as a product code. When it is not found, the text is cleared and
        /// nothing else happens. When it is found, the product's category is loaded and made
        /// current, its Piato is taken, and the product runs through ProductSelectCommand as if it
        /// had been tapped.
        /// </summary>
        public ICommand PLUCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // A line being edited is dropped so the looked-up product starts a new line at
                    // quantity 1.
                    if (EditingItem != null)
                    {
                        EditingItem = null;
                        CurrentQnt = 1;
                    }

                    var x = await _dataStorageService.GetProductByCodeAsync(KeyboardText);
                    if (x != null)
                        await LoadItemsByGroup(x.idmonad);
                    else
                    {
                        KeyboardText = "";
                        return;
                    }

                    if (x != null)
                    {
                        var cat = await _dataStorageService.GetCategoryByIdAsync(x.idomades);
                        CurrentSelectedCategory = Mapper.MapCategoryToViewModel(cat);
                        CurrentPIATO = CurrentSelectedCategory.Piato;
                        ProductSelectCommand.Execute(Mapper.MapProductToViewModel(x));
                    }

                    KeyboardText = "";
                });
            }
        }

        /// <summary>
        /// Closes the keypad and returns to Groups. A typed number becomes the next quantity: "3"
        /// gives 3, and "abc" leaves the 1 set by EnsureElementVisible.
        /// </summary>
        public ICommand KeyboardXCommand
        {
            get
            {
                return new Command(() =>
                {
                    EditingItem = null;
                    EnsureElementVisible(ViewElement.Groups);
                    // This parse runs after EnsureElementVisible, so its value replaces the reset
                    // to 1.
                    if (decimal.TryParse(KeyboardText, out decimal qnt))
                    {
                        CurrentQnt = qnt;
                    }
                    KeyboardText = string.Empty;
                });
            }
        }

        /// <summary>
        /// Parses with AllowDecimalPoint only, in the current culture. For example, "2.5" is
        /// accepted where the culture uses a point, and "-2" or "1,000" is rejected. The line being
        /// edited always receives CurrentQnt, which is unchanged when the parse fails.
        /// </summary>
        public ICommand ChangeQntItem
        {
            get
            {
                return new Command(o =>
                {
                    PopUpModel item = o as PopUpModel;

                    if (decimal.TryParse(item.ObjectValue, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CurrentCulture, out decimal qnt))
                    {
                        CurrentQnt = qnt;
                    }
                    if (EditingItem != null)
                        EditingItem.Qnt = CurrentQnt;
                });
            }
        }

        /// <summary>
        /// Loads the tapped cart line into the editing state, shows its extras and switches to the
        /// landscape extras-review state.
        /// </summary>
        public ICommand EditCartItemCommand
        {
            get
            {
                return new Command<IExtraItemViewModel>(async (IExtraItemViewModel item) =>
                {
                    if (item != null)
                    {
                        SetEditingItem(item);
                        await Extras.ShowExtrasAsync(EditingItem);
                        EnsureElementVisible(ViewElement.ExtrasReviewLanscape);
                    }
                });
            }
        }

        /// <summary>
        /// Copies the line's quantity, PAREA and PIATO into the Current values, so the plus
        /// commands continue from the line's own numbers.
        /// </summary>
        public void SetEditingItem(IExtraItemViewModel item)
        {
            EditingItem = item;
            CurrentQnt = item.Qnt;
            CurrentPAREA = item.Parea;
            CurrentPIATO = item.PIATO;
        }

        /// <summary>
        /// Makes sure a price column is known, then runs ProductSelectCommandExecute. Any exception
        /// is caught, so a failed pick leaves the page as it was.
        /// </summary>
        public ICommand ProductSelectCommand
        {
            get
            {
                return new Command(async o =>
                {
                    try
                    {
                        if (CurrentPricelistColumn == null)
                            CurrentPricelistColumn = await pricelistService.GetCurrentPricelistAsync(ProgramType, Table);
                        var item = o as ProductViewModel;
                        await ProductSelectCommandExecute(item);

                    }
                    catch (Exception ex)
                    {
                    }
                });
            }
        }


        /// <summary>
        /// Asks for a unit price in a decimal popup and waits for its result. Text that does not
        /// parse, and any iOS device, where no popup is pushed, give null, which callers turn into
        /// 0 and abort.
        /// </summary>
        async Task<decimal?> RequestUserUnitPriceAsync()
        {
            PopUpModel pop = new PopUpModel()
            {
                TitlePage = L10n.Localize("TableOrderState_Give_Price_Unit"),
                typeKeyboard = PopUpModel.InputType.Decimal,
                ObjectType = PopUpModel.InputType.Decimal,
                WaitResult = new TaskCompletionSource<string>()
            };

            if (DeviceInfo.Platform != DevicePlatform.iOS)
            {
                await PushPageModel<PopUpPageModel>(pop, true);
                if (decimal.TryParse(await pop.WaitResult.Task, out decimal price))
                    return price;
            }

            return null;
        }

        /// <summary>
        /// Adds a product in one step, without opening the extras panel, and shows a toast. The
        /// category is reloaded when the product belongs to another one, so the line gets that
        /// category's id and Piato.
        /// </summary>
        [RelayCommand]
        public async Task ProductQuickAddAsync(ProductViewModel item)
        {
            if (CurrentPricelistColumn == null)
                CurrentPricelistColumn = await pricelistService.GetCurrentPricelistAsync(ProgramType, Table);
            CurrentSelectedProduct = item;

            var priceModel = CurrentSelectedProduct.UnitPrices.Where(x => x.Column == CurrentPricelistColumn).FirstOrDefault() ?? new ProductPriceListModel { Column = CurrentPricelistColumn };

            // A product not flagged ZeroPrice with a zero list price needs a price from the user.
            // The price is written into the shared price model itself, and an answer of 0 or no
            // answer aborts. With no price for the current column a new zero price model is used,
            // so the price is asked for in the same way.
            if (!CurrentSelectedProduct.ZeroPrice && priceModel.Price == 0)
            {
                priceModel.Price = (await RequestUserUnitPriceAsync()).GetValueOrDefault();
                if (priceModel.Price == 0)
                    return;
            }

            if (CurrentSelectedCategory == null || item.idomades != CurrentSelectedCategory.Id)
            {
                var cat = await _dataStorageService.GetCategoryByIdAsync(item.idomades);
                CurrentSelectedCategory = Mapper.MapCategoryToViewModel(cat);
                CurrentPIATO = CurrentSelectedCategory.Piato;
            }

            // The new line takes CurrentQnt, CurrentPAREA and CurrentPIATO at this moment.
            var tmpItem = CreateCartItemFromProduct(item, CurrentSelectedCategory.Id, priceModel.Price);
            EditingItem = tmpItem;
            await AddEditingItemToCartAsync();
            // The toast names the item just added, which with auto-add off is no longer EditingItem.
            Extras.ClearModifiers();
            await Toast.Make(string.Format(L10n.Localize("Order_ProductAddedToCart"), tmpItem.Description), CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
        }


        /// <summary>
        /// Builds a line for the tapped product and makes it EditingItem. The price is asked for as
        /// in ProductQuickAddAsync. With auto-add on, the line goes into the cart at once. The
        /// extras for the line are then shown, and the mode and extras count decide the next panel.
        /// A weighted product at quantity 1 opens the quantity popup.
        /// </summary>
        protected virtual async Task ProductSelectCommandExecute(ProductViewModel item)
        {
            // The extras category is cleared so the new product's extras open from the start.
            Extras.SelectedExtraCateg = null;

            CurrentSelectedProduct = item;

            var priceModel = CurrentSelectedProduct.UnitPrices.Where(x => x.Column == CurrentPricelistColumn).FirstOrDefault() ?? new ProductPriceListModel { Column = CurrentPricelistColumn };

            if (!CurrentSelectedProduct.ZeroPrice && priceModel.Price == 0)
            {
                priceModel.Price = (await RequestUserUnitPriceAsync()).GetValueOrDefault();
                if (priceModel.Price == 0)
                    return;
            }

            if (CurrentSelectedCategory == null || item.idomades != CurrentSelectedCategory.Id)
            {
                var cat = await _dataStorageService.GetCategoryByIdAsync(item.idomades);
                CurrentSelectedCategory = Mapper.MapCategoryToViewModel(cat);
                CurrentPIATO = CurrentSelectedCategory.Piato;
            }
            var newOrderItem = CreateCartItemFromProduct(item, CurrentSelectedCategory.Id, priceModel.Price);
            // A new line starts with an empty SubItems list.
            newOrderItem.SubItems = new List<IExtraItemViewModel>();
            EditingItem = newOrderItem;
            if (autoAddOrderItemSetting)
            {
                await AddEditingItemToCartAsync();
            }
            Extras.ClearModifiers();
            await Extras.ShowExtrasAsync(EditingItem);

            // In four-split view, a product with extras is added straight to OrderItems without a
            // new guid, unless auto-add has put it there already.
            if (Extras.CurrentExtras.Count > 0)
            {
                // In OneView and SplitView a product with extras opens the Extras panel. In
                // FourSpitView no panel change is made.
                if (OrderViewMode == OrderViewModes.OneView
                    || OrderViewMode == OrderViewModes.SplitView)
                {
                    EnsureElementVisible(ViewElement.Extras);
                }
                else if (OrderViewMode == OrderViewModes.FourSpitView && !OrderItems.Contains(newOrderItem))
                {
                    OrderItems.Add(newOrderItem);

                }
            }
            else
            {
                // A product without extras also shows the Extras panel and resets the next
                // quantity to 1.
                EnsureElementVisible(ViewElement.Extras);
                CurrentQnt = 1;
            }

            // Example: a weighted product picked at quantity 1 asks for its quantity at once. One
            // picked after typing "3" keeps 3.
            if (item.Weighted && CurrentQnt == 1)
                QntCustomCommand.Execute(newOrderItem);

        }

        /// <summary>
        /// Only the product id, description, menu flag, the category and the given unit price come
        /// from the arguments. PIATO, PAREA and quantity come from the Current values.
        /// </summary>
        protected virtual OrderItemViewModel CreateCartItemFromProduct(ProductViewModel item, int categoryId, decimal uprice)
        {
            var orderItem = new OrderItemViewModel
            {
                idAPOTH = item.id,
                PIATO = CurrentPIATO,
                Parea = CurrentPAREA,
                GroupId = categoryId,
                Qnt = CurrentQnt,
                Description = item.perig,
                UPrice = uprice,
                IsMenu = item.IsMenu,
            };

            return orderItem;
        }

        /// <summary>
        /// Clears the line being edited, then drills into a category that has children or opens the
        /// products of a leaf. A parameter that is not a CategoryVM does nothing past the clear.
        /// </summary>
        [RelayCommand]
        async Task SelectCategoryAsync(object o)
        {
            EditingItem = null;

            if (!(o is CategoryVM category))
                return;

            CurrentSelectedCategory = category;
            if (category.Children > 0)
            {
                // The product list is emptied while a parent category is opened.
                CurrentItems.Clear();
                await SetCategoriesAsync(category);
            }
            else
            {
                await LoadItemsByGroup(category.Id);
                EnsureElementVisible(ViewElement.Items);
                // Piato is taken from the leaf category after its products are loaded.
                CurrentPIATO = category.Piato;
            }
        }

        /// <summary>
        /// Loads the level above ParentCategory. When ParentCategory or its ParentId is null, the
        /// root level is loaded.
        /// </summary>
        [RelayCommand]
        public async Task CategoryUpTree()
        {
            if (ParentCategory?.ParentId != null)
            {
                var parentCat = await _dataStorageService.GetCategoryByIdAsync(ParentCategory.ParentId.Value);
                await SetCategoriesAsync(parentCat);
            }
            else
                await SetCategoriesAsync();
        }

        /// <summary>
        /// Opens a text popup and waits for its result. A null result keeps the old comments, and
        /// an empty string replaces them.
        /// </summary>
        [RelayCommand]
        async Task SetOrderCommentsAsync()
        {
            TaskCompletionSource<string> completion = new TaskCompletionSource<string>();
            await PushPageModel<PopUpPageModel>(new PopUpModel()
            {
                TitlePage = L10n.Localize("Comments"),
                typeKeyboard = PopUpModel.InputType.Text,
                ObjectType = PopUpModel.InputType.Text,
                WaitResult = completion,
            }, true);

            var newComment = await completion.Task;
            if (newComment != null)
                OrderComments = newComment;
        }

        /// <summary>
        /// Loads a category's products and keeps only those shown for the current ProgramType. It
        /// sorts them by setting and sets stock status, then replaces CurrentItems. Any failure is
        /// caught and leaves CurrentItems unchanged.
        /// </summary>
        public virtual async Task LoadItemsByGroup(int groupId)
        {
            try
            {
                var products = await _dataStorageService.GetProductsByCategoryAsync(groupId);
                var qprods = Mapper.MapProductsToViewModel(products).AsQueryable();

                // ProgramType values other than these three apply no filter.
                if (ProgramType == ProgramType.Dinein)
                    qprods = qprods.Where(x => x.ShowPPC == true);
                else if (ProgramType == ProgramType.TakeAway)
                    qprods = qprods.Where(x => x.ShowTogo == true);
                else if (ProgramType == ProgramType.Delivery)
                    qprods = qprods.Where(x => x.ShowDelivery == true);

                // Ordering setting 1 sorts by OrderInOmad and 2 by perig; the service filter above
                // has already chosen the products.
                if (App.Model.AppSettings.ProductsOrderingSetting == 1)
                    qprods = qprods.OrderBy(p => p.OrderInOmad);
                else if (App.Model.AppSettings.ProductsOrderingSetting == 2)
                    qprods = qprods.OrderBy(p => p.perig);


                // Products without an entry keep their mapped stock status.
                Dictionary<int, byte> productsStocks = await productStockService.GetProductsStocksAsync();
                if (productsStocks?.Count > 0)
                {
                    foreach (var pr in qprods)
                    {
                        if (productsStocks.TryGetValue(pr.id, out byte stockStatus))
                        {
                            // Example: a stock entry of 20 marks the product out of stock. Any
                            // other value present, such as 5, marks it near the end.
                            if (stockStatus == 20)
                                pr.StockStatus = ProductStockStatuses.OutOfStock;
                            else
                                pr.StockStatus = ProductStockStatuses.NearEnd;
                        }
                    }
                }

                CurrentItems = qprods.ToList();

            }
            catch (Exception ex)
            {
            }
        }

        #region ReviewCommands
        /// <summary>
        /// Adds 1 to a review line's quantity and recalculates the sum. Other parameters are
        /// ignored.
        /// </summary>
        public ICommand QntPlusReviewCommand
        {
            get
            {
                return new Command(o =>
                {
                    OrderItemViewModel orderItemViewModel = o as OrderItemViewModel;
                    if (orderItemViewModel == null)
                        return;
                    //Qnt
                    orderItemViewModel.Qnt += 1;
                    CalculateSums();

                });
            }
        }

        /// <summary>
        /// Makes the tapped review line EditingItem and shows its extras, without changing the
        /// current panel.
        /// </summary>
        public ICommand ChangeIdiotsReviewCommand
        {
            get
            {
                return new Command(async o =>
                {
                    OrderItemViewModel orderItem = o as OrderItemViewModel;
                    EditingItem = orderItem;
                    await Extras.ShowExtrasAsync(EditingItem);
                });
            }
        }

        /// <summary>
        /// Removes the delete-confirm flag that DeleteReviewCommand or RemoveCommand set.
        /// </summary>
        public ICommand CancelDeleteReviewCommand
        {
            get
            {
                return new Command(o =>
                {
                    OrderItemViewModel orderItemViewModel = o as OrderItemViewModel;
                    if (orderItemViewModel == null)
                        return;

                    orderItemViewModel.ConfirmDelete = false;
                });
            }
        }

        /// <summary>
        /// Deletes in two taps: the first sets ConfirmDelete, and the second removes the line,
        /// which updates the sums through CollectionChanged.
        /// </summary>
        public ICommand DeleteReviewCommand
        {
            get
            {
                return new Command(o =>
                {
                    OrderItemViewModel orderItemViewModel = o as OrderItemViewModel;
                    if (orderItemViewModel == null)
                        return;

                    if (orderItemViewModel.ConfirmDelete)
                        OrderItems.Remove(orderItemViewModel);
                    else
                        orderItemViewModel.ConfirmDelete = true;
                });
            }
        }

        /// <summary>
        /// Sets the first-step delete flag directly on the line.
        /// </summary>
        public ICommand RemoveCommand
        {
            get
            {
                return new Command(o =>
                {
                    (o as OrderItemViewModel).ConfirmDelete = true;
                });
            }
        }

        /// <summary>
        /// Adds 1 to the PAREA of the line passed in.
        /// </summary>
        public ICommand PareaPlusCommand
        {
            get
            {
                return new Command(o =>
                {
                    OrderItemViewModel orderItemViewModel = o as OrderItemViewModel;
                    if (orderItemViewModel == null)
                        return;
                    orderItemViewModel.Parea += 1;
                });
            }
        }

        /// <summary>
        /// Adds 1 to the PIATO of the line passed in.
        /// </summary>
        public ICommand PiatoPlusCommand
        {
            get
            {
                return new Command(o =>
                {
                    OrderItemViewModel orderItemViewModel = o as OrderItemViewModel;
                    if (orderItemViewModel == null)
                        return;
                    orderItemViewModel.PIATO += 1;
                });
            }
        }

        /// <summary>
        /// Opens a decimal popup that carries the line as ItemParameter, so ChangeQntCommand knows
        /// which line to change. ProductSelectCommandExecute uses it for weighted products.
        /// </summary>
        public ICommand QntCustomCommand
        {
            get
            {
                return new Command(async o =>
                {
                    await PushPageModel<PopUpPageModel>(new PopUpModel()
                    {
                        TitlePage = L10n.Localize("PopUp_Quantity"),
                        typeKeyboard = PopUpModel.InputType.Decimal,
                        ExecutedCommand = ChangeQntCommand,
                        ItemParameter = o as OrderItemViewModel,
                        ObjectType = PopUpModel.InputType.Decimal,
                    }, true);
                });
            }
        }

        /// <summary>
        /// Applies the parsed quantity only when the popup carries an OrderItemViewModel and the
        /// text parses in the current culture. The sum is recalculated either way.
        /// </summary>
        public ICommand ChangeQntCommand
        {
            get
            {
                return new Command(o =>
                {
                    PopUpModel item = o as PopUpModel;
                    if (item.ItemParameter is OrderItemViewModel orderItem && decimal.TryParse(item.ObjectValue, out decimal qnt))
                        orderItem.Qnt = qnt;
                    CalculateSums();
                });
            }
        }

        /// <summary>
        /// Offers PAREA values "0" to "19" in an action sheet. A dismissed sheet returns text that
        /// does not parse as byte, so the line keeps its value.
        /// </summary>
        public ICommand PareaSelectCommand
        {
            get
            {
                return new Command(async o =>
                {
                    OrderItemViewModel item = o as OrderItemViewModel;
                    string[] pareaValues = new string[20];
                    for (byte i = 0; i < 20; i++)
                    {
                        pareaValues[i] = i.ToString();
                    }

                    var parea = await DisplayActionSheet(L10n.Localize("SelectParea"), "", null, pareaValues);
                    if (byte.TryParse(parea, out byte val))
                        item.Parea = val;
                });
            }
        }

        /// <summary>
        /// Same as PareaSelectCommand with PIATO values "0" to "4".
        /// </summary>
        public ICommand PiatoSelectCommand // APO REVIEW
        {
            get
            {
                return new Command(async o =>
                {
                    OrderItemViewModel item = o as OrderItemViewModel;
                    string[] piatoValues = new string[5];
                    for (byte i = 0; i < 5; i++)
                    {
                        piatoValues[i] = i.ToString();
                    }

                    var piato = await DisplayActionSheet(L10n.Localize("SelectPiato"), "", null, piatoValues);
                    if (byte.TryParse(piato, out byte val))
                        item.PIATO = val;
                });
            }
        }


        /// <summary>
        /// Shows a discount choice: the first two entries are percent and amount, and the rest are
        /// server discounts. The first two need the user's EKPTOSH_EIDOUS access and open a popup.
        /// A server discount is previewed by the server and its per-line results are written into
        /// the cart.
        /// </summary>
        [RelayCommand]
        private async Task Ekptosi()
        {
            try
            {
                var discounts = await App.Model.Proxy.GetAllDiscounts2Async(ProgramType.Anonymous);
                var stringList = new List<string>();
                stringList.Add(L10n.Localize("TableOrderState_PercentDiscount"));
                stringList.Add(L10n.Localize("TableOrderState_AmountDiscount"));

                if (discounts != null)
                {
                    foreach (var item in discounts)
                    {
                        stringList.Add(item.perig);
                    }
                }

                var result = await DisplayActionSheet(L10n.Localize("TableOrderState_SelectDiscount"), L10n.Localize("Cancel"), null, stringList.ToArray());
                // A cancelled or dismissed sheet returns text not in the list, so idx is -1 and
                // the default case does nothing.
                var idx = Array.IndexOf(stringList.ToArray(), result);
                switch (idx)
                {
                    case 0:
                        {
                            if (!App.Model.LoggedInUser.Access.EKPTOSH_EIDOUS)
                            {
                                await DisplayAlert("Error", L10n.Localize("RermisionDenied"), L10n.Localize("OK"));
                            }
                            else
                            {
                                await PushPageModel<PopUpPageModel>(new PopUpModel()
                                {
                                    TitlePage = L10n.Localize("TableOrderState_PressPercentDiscount"),
                                    typeKeyboard = PopUpModel.InputType.Decimal,
                                    ExecutedCommand = KerasmaPosostoCommand,
                                    ItemParameter = null,
                                    ObjectType = PopUpModel.InputType.Decimal,
                                }, true);
                            }
                            break;
                        }
                    case 1:
                        {
                            if (!App.Model.LoggedInUser.Access.EKPTOSH_EIDOUS)
                            {
                                await DisplayAlert("Error", L10n.Localize("RermisionDenied"), L10n.Localize("OK"));
                            }
                            else
                            {
                                await PushPageModel<PopUpPageModel>(new PopUpModel()
                                {
                                    TitlePage = L10n.Localize("TableOrderState_PressAmountDiscount"),
                                    typeKeyboard = PopUpModel.InputType.Decimal,
                                    ExecutedCommand = KerasmaPosoCommand,
                                    ItemParameter = null,
                                    ObjectType = PopUpModel.InputType.Decimal,
                                }, true);
                            }
                            break;
                        }
                    default:
                        {
                            if (idx > 1)
                            {
                                // Entries from index 2 onward map to discounts in the same order,
                                // so index 4 is discounts[2].
                                var discountId = discounts[idx - 2].id;
                                var reply = await App.Model.Proxy.PreviewCustoEkptosiAsync(discountId, OrderItems.Cast<ParagItemModel>().ToArray(),ProgramType);
                                var errorReply = reply?.ErrorDescr;
                                // A reply flagged as an error whose description starts with "$" is
                                // shown to the user, and nothing is written into the cart.
                                if (reply?.HasError == true && errorReply.Trim() != "" && errorReply.StartsWith("$"))
                                {
                                    await DisplayAlert("QUATETRO", String.Format(L10n.Localize("ErrorDiscountProOrder"), errorReply), L10n.Localize("OK"));
                                }
                                else
                                {
                                    // Preview items are written back by index, so the server reply
                                    // follows the cart order. Example: TIMHM 8 with EKPTOSH_100 of
                                    // 25 gives AxiaEkpt 2.
                                    var previewItems = System.Text.Json.JsonSerializer.Deserialize<ParagItemModel[]>(reply?.reply?.ToString());
                                    for (int i = 0; i < previewItems.Length; i++)
                                    {
                                        ((OrderItems[i]) as OrderItemViewModel).DiscountPercent = previewItems[i].EKPTOSH_100;
                                        ((OrderItems[i]) as OrderItemViewModel).idDiscount = previewItems[i].idDiscount;
                                        ((OrderItems[i]) as OrderItemViewModel).UPrice = previewItems[i].TIMHM;
                                        ((OrderItems[i]) as OrderItemViewModel).AxiaEkpt =previewItems[i].TIMHM * (previewItems[i].EKPTOSH_100/100M) ;
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                IsWorking = false;
            }
        }

        /// <summary>
        /// Applies a percent discount to every line. Example: 15 on a line with VirtualPrice 20
        /// gives AxiaEkpt 3 and DiscountPercent 15. Values of 0 or below, or above 100, change no
        /// line, although Discount still keeps them.
        /// </summary>
        public ICommand KerasmaPosostoCommand
        {
            get
            {
                return new Command(o =>
                {
                    PopUpModel item = (o as PopUpModel);
                    Discount = decimal.Parse(item.ObjectValue);
                    if (Discount > 0 && Discount <= 100)
                    {
                        foreach (var obj in OrderItems)
                        {
                            (obj as OrderItemViewModel).AxiaEkpt = obj.VirtualPrice * (Discount / 100);
                            (obj as OrderItemViewModel).DiscountPercent = Discount;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Spreads an amount discount over the cart as a percentage. Example: 10 off an OrderSum of
        /// 50 is 20 percent, so a line with VirtualPrice 30 gets AxiaEkpt 6 and DiscountPercent 20.
        /// </summary>
        public ICommand KerasmaPosoCommand
        {
            get
            {
                return new Command(o =>
                {
                    PopUpModel item = (o as PopUpModel);
                    Discount = decimal.Parse(item.ObjectValue);
                    decimal tmp = (Discount * 100) / OrderSum;
                    foreach (var obj in OrderItems)
                    {
                        (obj as OrderItemViewModel).AxiaEkpt = obj.VirtualPrice * (tmp / 100);
                        (obj as OrderItemViewModel).DiscountPercent = tmp;
                    }
                });
            }
        }

       
        /// <summary>
        /// Shows the product's price in the current column with two decimals. A product with no
        /// price for that column shows 0.00.
        /// </summary>
        [RelayCommand]
        async Task ShowPrice(ProductViewModel item)
        {
            if (item != null)
            {
                decimal price = item.UnitPrices.Where(x => x.Column == CurrentPricelistColumn).FirstOrDefault()?.Price ?? 0m;
                await DisplayAlert(price.ToString("N2"), item.perig, "OK");
            }
        }

        /// <summary>
        /// Opens the line editor at the quantity part. Prices can be changed only with the user's
        /// ALLAGH_AXIAS access and when the line has no AxiaEkpt above 0. A parameter that is not
        /// an OrderItemViewModel makes the comparison null, so prices cannot be changed.
        /// </summary>
        public ICommand ReviewItemChangeQntCommand
        {
            get
            {
                return new Command(async (o) =>
                {
                    OrderItemEditPageModel.InitData args = new OrderItemEditPageModel.InitData()
                    {
                        OrderItem = o as IExtraItemViewModel,
                        CanChangePrices = (App.Model.LoggedInUser.Access.ALLAGH_AXIAS && (o as OrderItemViewModel)?.AxiaEkpt <= 0),
                        DefaultEditPart = OrderItemEditPageModel.EditingPart.Qnt,
                        PriceList = byte.Parse(CurrentPricelistColumn.Replace("timhm", "")),
                    };


                    await PushPageModel<OrderItemEditPageModel>(args);
                });
            }
        }

        #endregion
    }
        #endregion
}

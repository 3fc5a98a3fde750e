/*
 * Manages several takeaway orders on one screen, where ParkedOrders holds every open order
 * including CurrentOrder. Parking creates a fresh order and makes it current while the old one
 * stays in the list; closing drops the current order and selects the last one left. SendOrder
 * sends the current order, opens the payment page for the returned id and then replaces the sent
 * order. Each send command ends by returning the current order to its top category view.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FreshMvvm;
using FreshMvvm.Maui;
using LanvaVel.Services;
using LanvaVel.ViewModels;
using FenteTia;
using FenteTia.Models;
using FenteTia.Proxy;
using static LanvaVel.PageModels.TogoOrderPageModel;

namespace LanvaVel.PageModels;
public partial class TogoPageModel : FreshBasePageModel
{
    public ObservableCollection<TogoOrderPageModel> ParkedOrders
    {
        get => _ParkedOrders;
        set
        {
            if (Equals(_ParkedOrders, value))
                return;

            _ParkedOrders = value;

            // The dependent properties are announced here because they read the collection; Add
            // and Remove on the collection do not run this setter, so callers raise
            // HasParkedOrders themselves.
            RaisePropertyChanged(nameof(HasParkedOrders));
            RaisePropertyChanged(nameof(CloseCommand));
            RaisePropertyChanged(nameof(ParkCommand));
            RaisePropertyChanged(nameof(ParkedOrders));
        }
    }
    private ObservableCollection<TogoOrderPageModel> _ParkedOrders;

    public TogoOrderPageModel CurrentOrder
    {
        get => _CurrentOrder;
        set
        {
            if (Equals(_CurrentOrder, value))
                return;

            _CurrentOrder = value;
            RaisePropertyChanged(nameof(CloseCommand));
            RaisePropertyChanged(nameof(CurrentOrder));
        }
    }
    private TogoOrderPageModel _CurrentOrder;
    private readonly IDataStorageService dataStorageService;
    private readonly PricelistService pricelistService;
    private readonly ProductStockService productStockService;

    /// <summary>
    /// True only with more than one order, so closing can never remove the single remaining order.
    /// </summary>
    public bool HasParkedOrders => ParkedOrders.Count > 1;
    public TogoPageModel(IDataStorageService dataStorageService, PricelistService pricelistService, ProductStockService productStockService)
    {        
        ParkedOrders = [];
        this.dataStorageService = dataStorageService;
        this.pricelistService = pricelistService;
        this.productStockService = productStockService;
    }

    public override void Init(object initData)
    {
        CreateNewOrder(true);
    }

    private TogoOrderPageModel CreateNewOrder(bool setAsCurrent)
    {
        // Each order is a separate page model resolved from the container and initialized without
        // data before being set to split view with its groups shown.
        var order = this.ResolvePageModel<TogoOrderPageModel>();
        order.Init(null);
        order.OrderViewMode = OrderPageModel.OrderViewModes.SplitView;
        order.autoAddOrderItemSetting = true;

        order.EnsureElementVisible(OrderPageModel.ViewElement.Groups);
        ParkedOrders.Add(order);
        if (setAsCurrent)
            CurrentOrder = order;
        
        return order;
    }
    public ICommand CloseCommand
    {
        get => new Command(() =>
        {
            if (HasParkedOrders)
            {
                // With three orders, closing the current one leaves two and the last of them
                // becomes current.
                ParkedOrders.Remove(CurrentOrder);
                RaisePropertyChanged(nameof(HasParkedOrders));
                CurrentOrder = ParkedOrders.Last();
            }
        });
    }

    private async Task SendOrder(SendOrderType orderType)
    {
        // Sent without the receipt flag; a null id skips everything below and leaves the order
        // open and current.
        var logarId = await CurrentOrder.SendTogoOrderAsync(orderType, false);
        if (logarId != null)
        {
            await ShowPayments(logarId.Value);

            // After payment the sent order leaves the list; if none remain, a new one is created
            // so CurrentOrder still holds an order.
            if (ParkedOrders.Count > 0)
            {
                ParkedOrders.Remove(CurrentOrder);
            }

            if (ParkedOrders.Count == 0)
                CreateNewOrder(true);
            else
                CurrentOrder = ParkedOrders.Last();

            RaisePropertyChanged(nameof(HasParkedOrders));
        }
    }

    private async Task ShowPayments(int logarId)
    {
        // Builds the payment lines from the order's stored rows; the unit price adds the discount
        // back and divides by the quantity, so 2 items with telaxia 9 and ekpt 1 give 5, and a
        // zero quantity gives 0 instead of dividing.
        IEnumerable<InvoiceItemVM> items = (await App.Model.Proxy!.GetKATAST_TRAPAsync(logarId, ProgramType.FastRetail))
            .Select(x => new InvoiceItemVM()
            {
                ProductId = x.idAPOTH,
                Description = x.perig,
                Qnt = x.posot,
                IdTransTr = x.Id,
                VatPercent = x.fpa100,
                UnitPriceVated = x.posot > 0 ? (x.telaxia + x.ekpt) / x.posot : 0,
                DiscountAmount = x.ekpt,
            });
        await PushPageModel<PayAndReceiptPageModel>(new PayAndReceiptPageModel.InitData()
        {
            IdLogar = logarId,
            InvoiceItems = items,
            ProgramType = ProgramType.FastRetail
        });
    }

    public ICommand SendOrderCommand
    {
        // Home runs after every send, whether or not the send produced an id.
        get => new Command(async () =>
        {
            await SendOrder(SendOrderType.None);
            await Home();
        });
    }

    public Command PacketCommand
    {
        get => new Command(async () =>
        {
            await SendOrder(SendOrderType.Packet);
            await Home();
        });
    }

    public Command OnHandCommand
    {
        get => new Command(async () =>
        {
            await SendOrder(SendOrderType.OnHand);
            await Home();
        });
    }

    public ICommand ParkCommand
    {
        get => new Command(() =>
        {
            // The current order stays in ParkedOrders while the new empty one becomes current.
            CreateNewOrder(true);

            RaisePropertyChanged(nameof(HasParkedOrders));
        });
    }
    [RelayCommand]
    public async Task Home()
    {
        await CurrentOrder.CategoryUpTree();
        CurrentOrder.EnsureElementVisible(OrderPageModel.ViewElement.Groups);
    }
}

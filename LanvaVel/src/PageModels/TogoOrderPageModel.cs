/*
 * Builds and sends a takeaway retail order from the items collected by the base order page model.
 * SendTogoOrderAsync converts the items to parag rows and attaches the comments and an optional
 * packaging tag. It sends them through the proxy and returns the id parsed from the reply, which
 * it also keeps in EditingLogarID. The cached stock is cleared when the send changes the runtime
 * stock signature.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LanvaVel.Helpers;
using LanvaVel.Services;
using LanvaVel.ViewModels;
using FenteTia;
using FenteTia.Common;
using RuntimeSettings = FenteTia.Common.RuntimeSettings;
using FenteTia.Models;
using FenteTia.Proxy;

namespace LanvaVel.PageModels;
public partial class TogoOrderPageModel : OrderPageModel
{
    /// <summary>
    /// None sends no PAKETO tag; Packet and OnHand add one with the matching localized text.
    /// </summary>
    public enum SendOrderType
    {
        None = 0,
        Packet = 1,
        OnHand = 2,
    }

    public int? EditingLogarID;

    public TogoOrderPageModel(IDataStorageService dataStorageService, PricelistService pricelistService, ProductStockService productStockService) : base(dataStorageService, productStockService,pricelistService)
    {
        ViewIsAppearing();
        SendOrderCommand = new Command(async () => await SendTogoOrderAsync(SendOrderType.None, true));

        ProgramType = ProgramType.FastRetail;
    }

    public async Task<int?> SendTogoOrderAsync(SendOrderType sendOrderType, bool receipt)
    {
        // An empty order sends nothing and yields null, the same result as an unsuccessful send.
        if (OrderItems.Count == 0)
            return null;

        var parag = OrderItemViewModel.ToParagItemModel(OrderItems.Cast<OrderItemViewModel>());

        var tags = new List<FieldTagsModel>(3);
        tags.Add(new FieldTagsModel() { Tag = "SXOLIA", Value = OrderComments });
        if (sendOrderType != SendOrderType.None)
            tags.Add(new FieldTagsModel() { Tag = "PAKETO", Value = sendOrderType == SendOrderType.Packet ? MultiLang.Togo_Packet : MultiLang.Togo_OnHand });
        var extraField = new ParagExtraField()
        {
            IdsConnected = null,
            lAskForYpoloipo = false,
            lPrint = true,
            LOGARIASMOS = receipt,
            OpenIfClosedAtoma = 0,
            RoomName = "",
            sHardwareId = App.Model.HardwareId,
            TheProgramType = ProgramType.FastRetail
        };

        if (CustomerCard != null)
        {
            extraField.PelCard = CustomerCard;
        }
        else
        {
            // Without a customer card the order carries no customer id.
            extraField.PelatId = null;
        }

        try
        {
            // IsWorking stays true for the whole exchange and is reset in finally, including on
            // each early return and on an exception.
            IsWorking = true;
            var stockSignatureBeforeSend = RuntimeSettings.OrderRuntimeSettings.StockRemainingSignature;
            var repl = await App.Model.Proxy!.FastRetailAsync(true, parag.ToArray(), tags.ToArray(), extraField);
            await CloudPrintHelper.HandleKReply(repl);
            // A reply whose Err starts with this prefix returns null without showing any alert.
            if (repl.Err.StartsWith("$666"))
                return null;

            if (!repl.IsReplyOK)
            {
                await DisplayAlert(string.Empty, repl.Err, "OK");
                EditingItem = null;
                return null;
            }
            // Comparing the signature taken before the send with the one after tells whether the
            // send changed stock, and only then is the cached stock dropped.
            if (stockSignatureBeforeSend != RuntimeSettings.OrderRuntimeSettings.StockRemainingSignature)
            {
                productStockService.ClearCached();
            }
            // On success Err carries the new id: "1234" yields 1234, while non-numeric text yields
            // null.
            if (int.TryParse(repl.Err, out var logarId))
            {
                EditingLogarID = logarId;
                return logarId;
            }
            return null;
        }
        catch (Exception ex)
        {
            await DisplayAlert(string.Empty, ex.Message, "OK");
            return null;
        }
        finally
        {
            IsWorking = false;
        }
    }

    protected override async Task ProductSelectCommandExecute(ProductViewModel item)
    {
        await base.ProductSelectCommandExecute(item);
        // Each newly selected product starts again at a quantity of one.
        CurrentQnt = decimal.One;

    }

    public Command SetOrderNameCommand
    {
        get
        {
            return new Command(async () => await DisplayAlert("", "Give a name for this order", "OK", "Cancel"));
        }
    }

    public string OrderDescr
    {
        get => _OrderDescr;
        set
        {
            if (string.Equals(_OrderDescr, value, StringComparison.Ordinal))
                return;
            _OrderDescr = value;
            RaisePropertyChanged(nameof(OrderDescr));
        }
    }
    private string _OrderDescr;
}

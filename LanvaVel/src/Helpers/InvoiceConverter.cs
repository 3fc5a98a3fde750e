/*
 * Maps a transaction record to an invoice item view model, copying the description, ids, VAT,
 * quantity and discount.
 */
using LanvaVel.ViewModels;

using FenteTia.Models;

namespace LanvaVel.Helpers;
class InvoiceConverter
{
    public static InvoiceItemVM ConvertToInvoiceItemVM(TranstrExtendedModel trans)
    {
        InvoiceItemVM item = new();
        item.Description = trans.perig;
        item.ProductId = trans.idAPOTH;
        item.IdTransTr = trans.Id;
        item.VatPercent = trans.fpa100;

        item.Qnt = trans.posot;

        // The unit price is (telaxia + ekpt) / posot, so 18 and 2 with a quantity of 4 give 5; a
        // quantity of zero or less leaves the default.
        if (trans.posot > 0)
        {
            item.UnitPriceVated = (trans.telaxia + trans.ekpt) / trans.posot;
        }

        item.DiscountAmount = trans.ekpt;

        return item;
    }
}

/*
 * Which price a product search shows: none, retail or last buy.
 */
namespace FenteTia.Models.Invoice
{
    public enum SearchProductPriceView
    {
        NoPrices,
        Retail,
        LastBuy
    }
}

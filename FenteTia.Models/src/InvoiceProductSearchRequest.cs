/*
 * Product search filters for invoices; paging comes from Limit and Offset in BaseSearchRequest.
 */
namespace FenteTia.Models;

public class InvoiceProductSearchRequest : BaseSearchRequest
{
    public string SearchTerm { get; set; }
    public int? CategoryId { get; set; }
    public Invoice.SearchProductPriceView PriceView { get; set; }
    public int? SupplierId { get; set; }
}

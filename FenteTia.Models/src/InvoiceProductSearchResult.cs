/*
 * One product search hit; Id and Name come from BaseSearchResult, and Stock may be null.
 */
namespace FenteTia.Models;

public class InvoiceProductSearchResult : BaseSearchResult
{
    public required string Code { get; set; }
    public required string Category { get; set; }
    public decimal SalePrice { get; set; }
    public int? Stock { get; set; }
    public decimal? LastBuyPrice { get; set; }
}

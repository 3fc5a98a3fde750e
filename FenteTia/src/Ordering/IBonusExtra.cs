/*
 * Contract for an extra on a product line: an id and a unit price.
 */
namespace FenteTia.Ordering
{
    public interface IBonusExtra
    {
        int Id { get; set; }
        decimal UnitPrice { get; set; }
    }
}

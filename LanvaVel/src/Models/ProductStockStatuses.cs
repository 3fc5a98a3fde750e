/*
 * Stock level of a product: InStock, NearEnd or OutOfStock.
 */
namespace LanvaVel.Models
{
    public enum ProductStockStatuses { InStock, NearEnd, OutOfStock }
}

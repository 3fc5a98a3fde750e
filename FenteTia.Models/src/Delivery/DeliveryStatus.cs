/*
 * Delivery status filter; the numeric values are explicit, not sequential.
 */
namespace FenteTia.Models.Delivery
{
    public enum DeliveryStatus
    {
        Closed = 0,
        Open = 1,
        All = 9,
        Kitchen = 5,
        Delivering = 4,
        NoDianomeas = 6,
    }

}

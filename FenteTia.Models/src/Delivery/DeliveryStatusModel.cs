/*
 * Bundles deliveries, calls, external orders and branches into one status snapshot.
 */
namespace FenteTia.Models.Delivery
{
    public class DeliveryStatusModel
    {
        public DeliveryModel[] DeliveryList { get; set; }
        public DeliveryCall[] DeliveryPhones { get; set; }
        public ExternalOrder[] ExternalOrders { get; set; }
        public BranchStore[] Branches { get; set; }
    }
}

/*
 * Wraps a DeliveryCommand with a bonus selection and two print flags.
 */
namespace FenteTia.Models.Delivery
{
    public class DeliveryOrderRequest
    {

        public DeliveryCommand DeliveryCommand { get; set; }
        public SelectionBonus SelectionBonus { get; set; }
        public bool SelfPrint { get; set; }
        public bool SkipOrderPrint { get; set; }
    }
}

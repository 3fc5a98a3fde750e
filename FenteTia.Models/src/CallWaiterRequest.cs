/*
 * Asks for a waiter on an order; WaiterId may be left null.
 */
namespace FenteTia.Models
{
    public class CallWaiterRequest
    {
        public int OrderId { get; set; }
        public int? WaiterId { get; set; }
    }
}

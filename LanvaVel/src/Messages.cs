/*
 * Names the message kinds that identify events such as selecting or deleting order items.
 */
namespace LanvaVel
{
    public enum Messages
    {
        OrderItemSelected,
        OrderItemPiatoSelectDialog,
        ChangePosotItemSelected,
        ChangePareaItemSelected,
        ChangeItemSelected,
        DeleteItemsSelected,
        BackFromExtrasReview,
        RefreshIdiotsStringFromExtras
    }
}

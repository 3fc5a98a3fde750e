namespace FenteTia.Models
{
    /// <summary>
    /// Receipt lifecycle states. Stored by position, so new members go at the end.
    /// </summary>
    public enum ReceiptIssueStatus
    {
        Queued,
        Processing,
        Signing,
        WaitingPosPayment,
        CompletedPosPayment,
        Completed,
        Failed,
        Cancelled
    }
}

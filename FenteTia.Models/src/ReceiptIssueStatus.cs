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
        Cancelled,

        // Names the app uses for the states above.
        New = Queued,
        Pending = WaitingPosPayment,
        Finished = Completed,
        ReceiptStatusPaid = Completed
    }
}

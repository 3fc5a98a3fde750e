namespace FenteTia.Models
{
    /// <summary>
    /// Stored by position, with AfterSuccessOrder as 0.
    /// </summary>
    public enum ExecuteOrderRequestInvoicePlan
    {
        AfterSuccessOrder,
        RequireSuccessInvoiceToPrint,
        /// <summary>
        /// The invoice is issued with the order's payment and printed.
        /// </summary>
        PrintAndSend
    }
}

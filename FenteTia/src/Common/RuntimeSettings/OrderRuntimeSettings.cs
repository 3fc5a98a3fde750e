namespace FenteTia.Common.RuntimeSettings
{
    /// <summary>
    /// Order state kept for the running app.
    /// </summary>
    public static class OrderRuntimeSettings
    {
        /// <summary>
        /// The stock signature of the last reply (KReply.StockRemainingSignature); a new one means
        /// the stock changed on the server.
        /// </summary>
        public static int StockRemainingSignature { get; set; }
    }
}

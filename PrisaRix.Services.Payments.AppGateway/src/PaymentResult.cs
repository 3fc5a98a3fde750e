namespace PrisaRix.Services.Payments.AppGateway
{
	/// <summary>
	/// What a payment app answered: whether the transaction went through, why not, which provider took
	/// it, and the transaction info a later refund names.
	/// </summary>
	public class PaymentResult
	{
		public bool Success { get; set; }
		public string Error { get; set; }
		public string ProviderName { get; set; }
		public string TransactionInfo { get; set; }
	}
}

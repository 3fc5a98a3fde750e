namespace PrisaRix.Services.Payments.AppGateway
{
	using System;

	/// <summary>
	/// A card payment asked of a payment app: the amount and tip, the caller's app id and its unique
	/// reference, how the receipt is printed, and for A.1155 receipts the provider's signature.
	/// </summary>
	public class PaymentRequest
	{
		public decimal Amount { get; set; }
		public decimal TipAmount { get; set; }
		public string AppId { get; set; }
		public string Uuid { get; set; }
		public PrintType PrintType { get; set; }
		public ProviderSignature ProviderSignature { get; set; }
	}

	/// <summary>
	/// The provider's signature of a receipt and its amounts, which the payment app passes on with the
	/// transaction.
	/// </summary>
	public class ProviderSignature
	{
		public string Signature { get; set; }
		public DateTime SignatureTime { get; set; }
		public decimal GrossAmount { get; set; }
		public decimal NetAmount { get; set; }
		public decimal VatAmount { get; set; }
		public decimal PayableAmount { get; set; }
		public string ReceiptUID { get; set; }
		public int ProviderId { get; set; }
		public string TerminalId { get; set; }
	}
}

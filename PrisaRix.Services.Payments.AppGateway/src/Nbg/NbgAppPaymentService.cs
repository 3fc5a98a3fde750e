namespace PrisaRix.Services.Payments.AppGateway.Nbg
{
	using System;
	using System.Globalization;
	using System.Text.Encodings.Web;
	using System.Text.Json;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// Gateway to the NBG payment app, the way the ePay gateway works: NbgActivity is started with the
	/// transaction as a JSON intent extra, hands it to the NBG app and passes the app's answer back here.
	/// Waits up to three minutes for the answer.
	/// </summary>
	public class NbgAppPaymentService : IPaymentAppGateway
	{
		/// <summary>
		/// The instance waiting for the NBG app's answer.
		/// </summary>
		internal static NbgAppPaymentService Instance;

		private SemaphoreSlim completeWait;

		PaymentResult result;

		/// <summary>
		/// Always throws; callers must use the PaymentRequest overload.
		/// </summary>
		public Task<PaymentResult> RequestPayment(string appId, string uuid, decimal amount, decimal tipAmount)
		{
			throw new NotSupportedException();
		}

		public Task<PaymentResult> RequestPayment(PaymentRequest request)
		{
			var signature = request.ProviderSignature;
			return SendAsync(new
			{
				id = "sale",
				data = new
				{
					amount = Amount(request.Amount),
					amount_cent = Amount(request.TipAmount),
					scl_amount = request.Uuid,
					scl_boolean = "true",
					scl_transaction = signature == null ? null : new
					{
						payment_id = request.Uuid,
						net_amount = Amount(signature.NetAmount),
						tax_amount = Amount(signature.VatAmount),
						gross_amount = Amount(signature.GrossAmount),
						payable_amount = Amount(signature.PayableAmount),
						terminal_id = signature.TerminalId,
						provider_id = signature.ProviderId,
						transaction_status = "004",
						transaction_datetime = signature.SignatureTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
						transaction_nonce = signature.Signature
					}
				}
			});
		}

		/// <summary>
		/// Refunds the earlier transaction whose id was returned as TransactionInfo.
		/// </summary>
		public Task<PaymentResult> RefundPayment(string appId, string uuid, decimal amount, string originalTransactionInfo)
		{
			return SendAsync(new
			{
				id = "refund",
				data = new
				{
					amount = Amount(amount),
					scl_amount = uuid,
					original_transaction = originalTransactionInfo
				}
			});
		}

		static string Amount(decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

		async Task<PaymentResult> SendAsync(object data)
		{
			var options = new JsonSerializerOptions()
			{
				Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
			};
			Instance = this;
			result = null;
			// Created before the activity starts so an answer arriving early still counts.
			completeWait = new SemaphoreSlim(0, 1);
			var intent = new Android.Content.Intent(Android.App.Application.Context, typeof(NbgActivity));
			intent.SetFlags(Android.Content.ActivityFlags.NewTask);
			intent.PutExtra("jsonPayload", JsonSerializer.Serialize(new { data }, options));
			Android.App.Application.Context.StartActivity(intent);

			if (!await completeWait.WaitAsync(TimeSpan.FromMinutes(3)))
			{
				return new PaymentResult() { ProviderName = "Nbg", Error = "No answer from the NBG app" };
			}
			return result;
		}

		internal void SetResult(PaymentResult paymentResult)
		{
			result = paymentResult;
			completeWait?.Release();
		}
	}
}

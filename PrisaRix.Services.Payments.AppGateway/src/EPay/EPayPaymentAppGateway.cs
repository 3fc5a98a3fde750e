/*
 * Starts a sale in a separate Android screen, EPayActivity, and waits for that screen to signal
 * completion. RequestPayment(PaymentRequest) turns the request's amounts and provider signature
 * into JSON, passes it to the activity as the "jsonPayload" extra, then awaits a semaphore for up
 * to three minutes. SetResult releases that semaphore, so it has to be called after a request has
 * started for the waiting call to resume.
 */
namespace PrisaRix.Services.Payments.AppGateway.EPay
{
	using System;
	using System.Globalization;
	using System.Text.Json;
	using System.Text.Encodings.Web;
	using System.Text.Unicode;
	using System.Threading;
	using System.Threading.Tasks;

	public class EPayPaymentAppGateway : IPaymentAppGateway
	{
		/// <summary>
		/// Holds the first gateway constructed; later instances never replace it.
		/// </summary>
		internal static EPayPaymentAppGateway Instance;
		
		private SemaphoreSlim completeWait;

		PaymentResult result;

		public EPayPaymentAppGateway()
		{
			if (Instance == null)
			{
				Instance = this;
			}
		}

		public Task<PaymentResult> RequestPayment(string appId, string uuid, decimal amount, decimal tipAmount)
		{
			// Always throws; only the PaymentRequest overload is implemented.
			throw new NotSupportedException();
		}

		async public Task<PaymentResult> RequestPayment(PaymentRequest request)
		{
			try
			{

				// N2 with the invariant culture gives two decimals and comma grouping, e.g. 1234.5
				// becomes "1,234.50".
				var data = new
				{
					id = "sale",
					data = new
					{
						amount = request.Amount.ToString("N2", CultureInfo.InvariantCulture),
						amount_cent = request.TipAmount.ToString("N2", CultureInfo.InvariantCulture),
						scl_amount = request.Uuid,
						scl_boolean = "true",
						scl_transaction = new
						{
							payment_id = request.Uuid,
							net_amount = request.ProviderSignature.NetAmount.ToString("N2", CultureInfo.InvariantCulture),
							tax_amount = request.ProviderSignature.VatAmount.ToString("N2", CultureInfo.InvariantCulture),
							gross_amount = request.ProviderSignature.GrossAmount.ToString("N2", CultureInfo.InvariantCulture),
							payable_amount = request.ProviderSignature.PayableAmount.ToString("N2", CultureInfo.InvariantCulture),
							terminal_id = request.ProviderSignature.TerminalId,
							transaction_status = "004",
							transaction_datetime = request.ProviderSignature.SignatureTime.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
							transaction_nonce = request.ProviderSignature.Signature
						}
					}
				};
				var options = new JsonSerializerOptions()
				{
					Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
				};
				// Wrapping once more yields {"data":{"id":"sale","data":{...}}}.
				var jsonData = JsonSerializer.Serialize(new { data }, options);
				// Starts at zero with a maximum of one, so WaitAsync blocks until a single
				// Release.
				completeWait = new SemaphoreSlim(0, 1);
				var intent = new Android.Content.Intent(Android.App.Application.Context, typeof(EPayActivity));
				// Needed because the activity is started from the application context, not from an
				// Activity.
				intent.SetFlags(Android.Content.ActivityFlags.NewTask);
				intent.PutExtra("jsonPayload", jsonData);
				Android.App.Application.Context.StartActivity(intent);

				// Returns after three minutes even if SetResult never runs; a timeout is reported
				// in the result's Error.
				if (!await completeWait.WaitAsync(TimeSpan.FromMinutes(3)))
				{
					return new PaymentResult() { ProviderName = "Epay", Error = "No answer from the ePay app" };
				}
			}
			catch (Exception ex)
			{
				// Failures while building or launching, such as a null ProviderSignature, come
				// back in Error instead of being thrown.
				Console.WriteLine(ex.Message);
				return new PaymentResult() { ProviderName = "Epay", Error = ex.Message };
			}
			// Returned only when the terminal screen signalled completion within the wait.
			return new PaymentResult() { ProviderName = "Epay" };
		}

		public Task<PaymentResult> RefundPayment(string appId, string uuid, decimal amount, string originalTransactionInfo)
		{
			throw new NotSupportedException();
		}

		public void SetResult()
		{
			result = new PaymentResult() { ProviderName = "Epay" };
			// The null check makes a call before any request do nothing.
			completeWait?.Release();
		}

		
	}
}

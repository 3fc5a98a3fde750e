namespace PrisaRix.Services.Payments.AppGateway.Viva
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// Gateway to the Viva terminal app: the transaction goes out as a vivapayclient://pay/v1 URI in a
	/// view intent, and the app answers by starting the callback URI, which VivaCallbackActivity hands
	/// back here. Waits up to three minutes for the answer.
	/// </summary>
	public class VivaPaymentService : IPaymentAppGateway
	{
		internal const string CallbackScheme = "prisarixviva";

		/// <summary>
		/// The instance waiting for the Viva app's answer.
		/// </summary>
		internal static VivaPaymentService Instance;

		private SemaphoreSlim completeWait;

		PaymentResult result;

		[Obsolete("use the RequestPayment(PaymentRequest request)")]
		public Task<PaymentResult> RequestPayment(string appId, string uuid, decimal amount, decimal tipAmount)
		{
			return RequestPayment(new PaymentRequest() { AppId = appId, Uuid = uuid, Amount = amount, TipAmount = tipAmount });
		}

		public Task<PaymentResult> RequestPayment(PaymentRequest request)
		{
			var query = new List<string>
			{
				"appId=" + Uri.EscapeDataString(request.AppId ?? ""),
				"action=sale",
				"clientTransactionId=" + Uri.EscapeDataString(request.Uuid ?? ""),
				"amount=" + Cents(request.Amount),
				"tipAmount=" + Cents(request.TipAmount),
				"show_receipt=" + (request.PrintType == PrintType.PrintByGateway ? "true" : "false"),
				"show_transaction_result=true",
			};
			// An A.1155 receipt carries the provider's signature and the signed data: receipt UID, time,
			// net, VAT, gross and payable amounts in cents, and terminal.
			if (request.ProviderSignature is { } signature)
			{
				var signed = string.Join(";", signature.ReceiptUID, signature.SignatureTime.ToString("yyyyMMddHHmmss"),
					Cents(signature.NetAmount), Cents(signature.VatAmount), Cents(signature.GrossAmount), Cents(signature.PayableAmount), signature.TerminalId);
				query.Add("aadeProviderId=" + signature.ProviderId);
				query.Add("aadeProviderSignatureData=" + Uri.EscapeDataString(signed));
				query.Add("aadeProviderSignature=" + Uri.EscapeDataString(signature.Signature ?? ""));
			}
			return SendAsync(query);
		}

		/// <summary>
		/// Cancels (refunds) the earlier transaction whose reference number was returned as TransactionInfo.
		/// </summary>
		public Task<PaymentResult> RefundPayment(string appId, string uuid, decimal amount, string originalTransactionInfo)
		{
			return SendAsync(new List<string>
			{
				"appId=" + Uri.EscapeDataString(appId ?? ""),
				"action=cancel",
				"clientTransactionId=" + Uri.EscapeDataString(uuid ?? ""),
				"amount=" + Cents(amount),
				"referenceNumber=" + Uri.EscapeDataString(originalTransactionInfo ?? ""),
			});
		}

		static string Cents(decimal amount) => ((long)Math.Round(amount * 100, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);

		async Task<PaymentResult> SendAsync(List<string> query)
		{
			Instance = this;
			result = null;
			// Created before the app starts so an answer arriving early still counts.
			completeWait = new SemaphoreSlim(0, 1);
			query.Add("callback=" + CallbackScheme + "://result");
			var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("vivapayclient://pay/v1?" + string.Join("&", query)));
			intent.SetFlags(Android.Content.ActivityFlags.NewTask);
			try
			{
				Android.App.Application.Context.StartActivity(intent);
			}
			catch (Android.Content.ActivityNotFoundException)
			{
				return new PaymentResult() { ProviderName = "Viva", Error = "The Viva terminal app is not installed" };
			}

			if (!await completeWait.WaitAsync(TimeSpan.FromMinutes(3)))
			{
				return new PaymentResult() { ProviderName = "Viva", Error = "No answer from the Viva terminal app" };
			}
			return result;
		}

		/// <summary>
		/// Takes the Viva app's answer: the callback URI with status, message and the transaction's reference.
		/// </summary>
		internal void SetResult(Android.Net.Uri answer)
		{
			var success = answer.GetQueryParameter("status") == "success";
			result = new PaymentResult()
			{
				Success = success,
				Error = success ? null : answer.GetQueryParameter("message") ?? answer.GetQueryParameter("status"),
				ProviderName = "Viva",
				TransactionInfo = answer.GetQueryParameter("referenceNumber"),
			};
			completeWait?.Release();
		}
	}
}

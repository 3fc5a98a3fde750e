namespace PrisaRix.Services.Payments.AppGateway.Nbg
{
	using System.Text.Json.Nodes;
	using Android.App;
	using Android.Content;
	using Android.OS;

	/// <summary>
	/// Started by NbgAppPaymentService with the transaction in its jsonPayload extra: hands it to the NBG
	/// app and passes the app's jsonResult answer (status "approved" or a reason in message, the
	/// transaction id) back to the gateway.
	/// </summary>
	[Activity]
	internal class NbgActivity : Activity
	{
		internal const string PaymentAction = "nbg.intent.action.PAYMENT";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var intent = new Intent(PaymentAction);
			intent.PutExtra("jsonPayload", Intent.GetStringExtra("jsonPayload"));
			try
			{
				StartActivityForResult(intent, 1);
			}
			catch (ActivityNotFoundException)
			{
				NbgAppPaymentService.Instance?.SetResult(new PaymentResult() { ProviderName = "Nbg", Error = "The NBG app is not installed" });
				Finish();
			}
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			var answer = resultCode == Result.Ok ? JsonNode.Parse(data?.GetStringExtra("jsonResult") ?? "{}") : null;
			var success = (string)answer?["status"] == "approved";
			NbgAppPaymentService.Instance?.SetResult(new PaymentResult()
			{
				Success = success,
				Error = success ? null : (string)answer?["message"] ?? "Cancelled",
				ProviderName = "Nbg",
				TransactionInfo = (string)answer?["transaction_id"],
			});
			Finish();
		}
	}
}

namespace PrisaRix.Services.Payments.AppGateway.EPay
{
	using Android.App;
	using Android.Content;
	using Android.OS;

	/// <summary>
	/// Started by EPayPaymentAppGateway with the sale in its jsonPayload extra: hands the sale to the ePay
	/// app and, when that app is done (or is not installed), signals the gateway.
	/// </summary>
	[Activity]
	internal class EPayActivity : Activity
	{
		internal const string SaleAction = "epay.intent.action.SALE";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var intent = new Intent(SaleAction);
			intent.PutExtra("jsonPayload", Intent.GetStringExtra("jsonPayload"));
			try
			{
				StartActivityForResult(intent, 1);
			}
			catch (ActivityNotFoundException)
			{
				EPayPaymentAppGateway.Instance?.SetResult();
				Finish();
			}
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			EPayPaymentAppGateway.Instance?.SetResult();
			Finish();
		}
	}
}

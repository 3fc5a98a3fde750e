namespace PrisaRix.Services.Payments.AppGateway.Viva
{
	using Android.App;
	using Android.Content;
	using Android.OS;

	/// <summary>
	/// Receives the Viva terminal app's answer at the callback URI and hands it to the waiting gateway.
	/// </summary>
	[Activity(Exported = true)]
	[IntentFilter(new[] { Intent.ActionView }, DataScheme = VivaPaymentService.CallbackScheme, DataHost = "result")]
	internal class VivaCallbackActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			VivaPaymentService.Instance?.SetResult(Intent.Data);
			Finish();
		}
	}
}

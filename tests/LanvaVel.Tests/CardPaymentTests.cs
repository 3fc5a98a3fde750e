/*
 * Resolves a payment-app gateway from its setting code, sends it payment requests, and reads back
 * through PaymentApps.Load what the app on the device recorded. Signed builds a request that
 * carries a server signature, as for remote-POS sales, while Sale builds a plain receipt sale.
 * Each test starts a fresh device first, because resolution goes through the running app's
 * services.
 */
using Android.StandIn;
using LanvaVel.Services;
using Microsoft.Extensions.DependencyInjection;
using PrisaRix.Services.Payments.AppGateway;

namespace LanvaVel.Tests;

/// <summary>
/// Card payments through a payment app (J9, J10): the gateway the app resolves for its payment-app setting
/// hands the sale to the app installed on the device and returns its answer.
/// </summary>
public class CardPaymentTests
{
    static IPaymentAppGateway Resolve(string code) =>
        IPlatformApplication.Current.Services.GetRequiredService<IAppPaymentGatewayResolver>().Resolve(code);

    // As PosPaymentWaitPopupPageModel asks for an A.1155 receipt the server signed.
    static PaymentRequest Signed(decimal amount) => new()
    {
        Amount = amount, AppId = "YOUR_APP_ID", Uuid = "RCPT-1", PrintType = PrintType.CloudWithoutRecreate,
        ProviderSignature = new() { Signature = "c2lnbmVk", SignatureTime = new DateTime(2026, 5, 4, 12, 30, 0), GrossAmount = amount, NetAmount = amount / 1.24m, VatAmount = amount - amount / 1.24m, PayableAmount = amount, ReceiptUID = "RCPT-1", ProviderId = 104, TerminalId = "16000001" },
    };

    [Theory]
    [InlineData("viva1155", "Viva")]
    [InlineData("nbg1155", "Nbg")]
    public async Task RemotePos1155_ThePaymentAppChargesTheSignedAmount(string code, string provider)
    {
        Device.Start(d => { });

        var result = await Resolve(code).RequestPayment(Signed(24.80m));

        Assert.True(result.Success, result.Error);
        Assert.Equal(provider, result.ProviderName);
        var terminal = PaymentApps.Load();
        var tx = Assert.Single(terminal.Transactions);
        // The recorded transaction carries the request's amount, its Uuid as the reference, the
        // signature, and the id the gateway returned as TransactionInfo.
        Assert.Equal((24.80m, "RCPT-1", "c2lnbmVk", result.TransactionInfo), (tx.Amount, tx.Reference, tx.ProviderSignature, tx.TransactionId));
        // The payment app on this device starts with 1000 available, so one charge of 24.80 leaves
        // 975.20.
        Assert.Equal(1000m - 24.80m, terminal.Available);
    }

    [Fact]
    public async Task Viva_WithoutRemotePos_PaysOnTheTerminal_AndADeclineIsNoSuccess()
    {
        Device.Start(d => { });
        var viva = Resolve("viva");
        // As PayAndReceiptPageModel takes the card part before issuing the receipt.
        PaymentRequest Sale(decimal amount) => new() { Amount = amount, AppId = "LanvaVel.Tests", Uuid = Guid.NewGuid().ToString(), PrintType = PrintType.Receipt };

        Assert.True((await viva.RequestPayment(Sale(990m))).Success);
        // After 990 of the 1000 is spent, only 10 remains, so a sale of 20 is declined.
        var declined = await viva.RequestPayment(Sale(20m));

        Assert.False(declined.Success);
        Assert.Contains("insufficient funds", declined.Error);
        // The declined sale leaves no transaction behind.
        Assert.Single(PaymentApps.Load().Transactions);
    }

    [Fact]
    public async Task PaymentAppNotInstalled_IsNoSuccess()
    {
        Device.Start(d => d.PaymentApps.Clear());

        // An unknown code resolves to no gateway, while the known codes still resolve and then
        // fail at payment time when no app is installed.
        Assert.Null(Resolve("unknown"));
        foreach (var code in new[] { "viva", "nbg1155" })
        {
            var result = await Resolve(code).RequestPayment(Signed(5m));
            Assert.False(result.Success);
            Assert.Contains("not installed", result.Error);
        }
    }
}

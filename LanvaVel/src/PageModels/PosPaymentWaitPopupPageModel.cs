using FenteTia.Models;
using FenteTia.Proxy;
using PrisaRix.Services.Payments.AppGateway;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using LanvaVel.Helpers;
using LanvaVel.Services;

namespace LanvaVel.PageModels;

public partial class PosPaymentWaitPopupPageModel : ObservableObject
{
    [ObservableProperty]
    string posPaymentStatus;

    [ObservableProperty]
    private string title;

    public Popup popup;

    /// <summary>
    /// Cancelling this source is the only thing that ends WaitCardPaymentToComplete. Both loops
    /// cancel it when they finish, and outside code may also cancel it to stop waiting.
    /// </summary>
    public CancellationTokenSource cancelPosPayment;
    private Guid queuedId;
    private IPaymentAppGateway paymentAppGateway;
    private ReceiptIssueStatus? status;

    public PosPaymentWaitPopupPageModel()
    {
        cancelPosPayment = new CancellationTokenSource();
        PosPaymentStatus = ReceiptIssueStatus.New.ToString();
        title = "Παρακαλώ περιμένετε...";
    }

    public async Task<ReceiptIssueStatus?> WaitCardPaymentToComplete(Guid queuedId)
    {
        this.queuedId = queuedId;

        // A gateway set through SetPaymentAppGateway picks the loop that starts the terminal
        // payment itself. Without one, the loop only polls. The await only covers starting the
        // loop, because StartNew returns the outer task while the async loop keeps running.
        Task loop;
        if (paymentAppGateway == null)
            loop = await Task.Factory.StartNew(() => LoopWait(), TaskCreationOptions.LongRunning);
        else
            loop = await Task.Factory.StartNew(() => LoopWaitAsRemotePos1155(), TaskCreationOptions.LongRunning);
        _ = loop.ContinueWith(t => { _ = t.Exception; cancelPosPayment.Cancel(); }, TaskContinuationOptions.OnlyOnFaulted);

        var tcs = new TaskCompletionSource<bool>();

        // Completion is signalled by the token rather than the loop task; an exception in the
        // loop cancels cancelPosPayment through the continuation above.
        using (cancelPosPayment.Token.Register(() => tcs.TrySetResult(true)))
        {
            await tcs.Task;
        }

        if (popup != null)
        {
            // The popup is closed with the last status read, which may be null when the server
            // returned no status.
            await popup.CloseAsync(status, CancellationToken.None);
        }

        return status;
    }

    public void SetPaymentAppGateway(IPaymentAppGateway paymentAppGateway)
    {
        this.paymentAppGateway = paymentAppGateway;
    }

    async Task LoopWait()
    {
        //dont exit the loop until payment is done on card terminal, meaning the receipt is not new (may be printed locally, may be finished on the server via cloud print)
        status = ReceiptIssueStatus.New;
        // Stays in the loop until the receipt is Finished or Failed, polling every 1.3 seconds. A
        // null status keeps it looping.
        while (status != ReceiptIssueStatus.Finished && status != ReceiptIssueStatus.Failed)
        {
            if (cancelPosPayment.IsCancellationRequested)
                break;

            // Throws TaskCanceledException if cancelled during the delay, so the Cancel call at
            // the end is then skipped.
            await Task.Delay(1300, cancelPosPayment.Token);
            status = await App.Model.Proxy.GetReceiptStatus(queuedId);

            if (status != null)
                PosPaymentStatus = status?.ToString() ?? string.Empty;
        }

        //if printed locally, wait for printing to complete
        if (status == ReceiptIssueStatus.Finished && App.Model.UseLocalPrinter)
        {
            await Task.Delay(500);
            PosPaymentStatus = "Printing...";
            // The print wait is capped at 7 seconds by its own token, independent of
            // cancelPosPayment.
            await CloudPrintHelper.WaitForPrintJobsAsync(1, new CancellationTokenSource(7000).Token);
        }

        cancelPosPayment.Cancel();
    }
    //remote pos 1155 line we run the remote pos call from HERE, because myDataControl on the pos may run the remote pos call multiple times when timed out in the background.
    async Task LoopWaitAsRemotePos1155()
    {
        if (paymentAppGateway == null)
            throw new Exception("PaymentAppGateway is not set.");

        bool paymentCompleted = false;

        status = ReceiptIssueStatus.New;
        //dont exit the loop until payment is done on card terminal, meaning the receipt is not new (may be printed locally, may be finished on the server via cloud print)
        while (status != ReceiptIssueStatus.Finished && status != ReceiptIssueStatus.Failed)
        {
            if (cancelPosPayment.IsCancellationRequested)
                break;

            await Task.Delay(1300, cancelPosPayment.Token);
            status = await App.Model.Proxy.GetReceiptStatus(queuedId);

            if (status != null)
            {
                PosPaymentStatus = status?.ToString() ?? string.Empty;
                // paymentCompleted makes sure the terminal payment is requested at most once per
                // wait, even when Pending is reported on several later polls.
                if (status == ReceiptIssueStatus.Pending && !paymentCompleted)
                {
                    ProviderSignatureDto providerSignature = await App.Model.Proxy.GetReceiptPaymentStatusAsync(queuedId);
                    PaymentRequest paymentRequest = new PaymentRequest()
                    {
                        Amount = providerSignature.PayableAmount,
                        AppId = "YOUR_APP_ID",
                        Uuid = providerSignature.ReceiptUID,
                        PrintType = PrintType.CloudWithoutRecreate,
                        ProviderSignature = new ProviderSignature()
                        {
                            Signature = providerSignature.Signature,
                            SignatureTime = providerSignature.SignatureTime,
                            GrossAmount = providerSignature.GrossAmount,
                            NetAmount = providerSignature.NetAmount,
                            VatAmount = providerSignature.VatAmount,
                            PayableAmount = providerSignature.PayableAmount,
                            ReceiptUID = providerSignature.ReceiptUID,
                            ProviderId = 104,
                            TerminalId = providerSignature.TerminalId
                        }
                    };

                    var paymentResult = await paymentAppGateway.RequestPayment(paymentRequest);
                    paymentCompleted = true;

                    var cardPaymentInfo = Mapper.MapCardPaymentInfo(paymentResult);
                    // The payment result is sent to the server before Success is checked, so
                    // failed attempts are recorded too.
                    await App.Model.Proxy.SetReceiptPaymentAsync(queuedId, cardPaymentInfo);

                    //if for some reason, payment failed, exit loop
                    if (!paymentResult.Success)
                    {
                        status = ReceiptIssueStatus.Failed;
                        PosPaymentStatus = $"Failed. {paymentResult.Error}";
                        new FileLogger().LogError(PosPaymentStatus);
                        // Keeps the failure message visible for 2 seconds before the loop exits
                        // and the popup closes.
                        await Task.Delay(2000);
                        break;
                    }

                    //experimental: local receipt printing for cloud receipts
                    //set SetReceiptPaymentAsync invokes the receipt queue manager on the server to process the receipt
                    //thus "Printing..." status will be set in local kmobile and the server code.
                    //server will completeReceipt, client will print, both will change status to finished as soon as possible
                    //hopefully preventing the dreaded "pending" state which is the main cause of "mydatalock" exceptions

                    // Experimental: Let API finalize receipt (status -> Printing), then print locally for cloud receipts.
                    if (App.Model.UseLocalPrinter)
                    {
                        PosPaymentStatus = "Printing...";

                        // The print wait ends after 7 seconds or on cancellation of the payment
                        // wait, whichever comes first.
                        var mergedPrint = CancellationTokenSource
                            .CreateLinkedTokenSource(cancelPosPayment.Token, new CancellationTokenSource(7000).Token).Token;

                        await CloudPrintHelper.WaitForPrintJobsAsync(1, mergedPrint);
                    }
                }
            }
        }
        cancelPosPayment.Cancel();
    }
}

/*
 * Contract for providers whose payments run in a separate app: request a payment from a
 * PaymentRequest or from loose values, or refund one, each answered asynchronously with a
 * PaymentResult.
 */
namespace PrisaRix.Services.Payments.AppGateway
{
    using System.Threading.Tasks;

    public interface IPaymentAppGateway
    {
        [System.Obsolete("use the RequestPayment(PaymentRequest request)")]
        Task<PaymentResult> RequestPayment(string appId, string uuid, decimal amount, decimal tipAmount);

        Task<PaymentResult> RequestPayment(PaymentRequest request);

        Task<PaymentResult> RefundPayment(string appId, string uuid, decimal amount, string originalTransactionInfo);
    }
}

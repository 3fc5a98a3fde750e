/*
 * Carries what is needed to issue one receipt: a Parastatiko document, print and wait flags, a
 * purpose and self-POS payment details.
 */
namespace FenteTia.Models
{
    public class IssueReceiptRequest
    {
        public Parastatiko Parastatiko { get; set; }

        public bool SelfPrint { get; set; }
        public bool WaitReceiptToComplete { get; set; }
        public IssueReceiptRequestPurpose Purpose { get; set; }
        public RemotePosPaymentInfoDto SelfPosPayment { get; set; }
    }
}

using System;

namespace FenteTia.Models
{
    /// <summary>
    /// The card terminal the server drives for a receipt's card payment.
    /// </summary>
    public class RemotePosPaymentInfoDto
    {
        public string TerminalId { get; set; }
        public RemotePosNsp NspName { get; set; }
    }

    /// <summary>
    /// The result of a card payment taken on the device, sent back for a queued receipt.
    /// </summary>
    public class CardPaymentInfoDto
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public string ProviderName { get; set; }
    }

    /// <summary>
    /// The provider's signature and amounts of a queued receipt, handed to the card terminal.
    /// </summary>
    public class ProviderSignatureDto
    {
        public string Signature { get; set; }
        public DateTime SignatureTime { get; set; }
        public decimal GrossAmount { get; set; }
        public decimal NetAmount { get; set; }
        public decimal VatAmount { get; set; }
        public decimal PayableAmount { get; set; }
        public string ReceiptUID { get; set; }
        public string TerminalId { get; set; }
    }
}

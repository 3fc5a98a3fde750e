/*
 * A receipt as JSON-friendly data for SendReceiptAsync: items, payments, footers, headers, a
 * discount on the total and an optional invoice customer. Each list starts empty, so JSON that
 * omits one still yields an empty list rather than null.
 */
using System.Collections.Generic;

namespace PrisaRix.Hardware.Fiscal
{
    /// <summary>
    /// A receipt as a driver prints it. Plain settable members, so it travels as JSON.
    /// </summary>
    public class Receipt
    {
        /// <summary>
        /// The example program deserializes with default System.Text.Json options, which match
        /// names by case: keys must be "Items", not "items".
        /// </summary>
        public List<ReceiptItem> Items { get; set; } = new List<ReceiptItem>();
        public List<ReceiptPayment> Payments { get; set; } = new List<ReceiptPayment>();
        public List<ReceiptFooter> Footers { get; set; } = new List<ReceiptFooter>();
        public List<FiscalHeaderLine> Headers { get; set; } = new List<FiscalHeaderLine>();
        /// <summary>
        /// Zero, with DiscountDescOnTotal null, when the JSON has no discount.
        /// </summary>
        public decimal DiscountAmountOnTotal { get; set; }
        public string DiscountDescOnTotal { get; set; }
        /// <summary>
        /// Invoice customer; null for a plain receipt.
        /// </summary>
        public ReceiptCustomer Customer { get; set; }
    }

    public class ReceiptItem
    {
        public string Descr { get; set; }
        public string Comments { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Qnt { get; set; }
        public int Department { get; set; }
        public decimal VatPercent { get; set; }
        public decimal DiscountAmount { get; set; }
        public string DiscountDescr { get; set; }
        /// <summary>
        /// A JSON item without Type gets 0, which is ReceiptType.Sale.
        /// </summary>
        public ReceiptType Type { get; set; }
    }

    public class ReceiptPayment
    {
        /// <summary>
        /// Defaults to 0, PaymentType.Cash, when omitted.
        /// </summary>
        public PaymentType PaymentType { get; set; }
        public string PaymentCode { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
    }

    public class ReceiptFooter
    {
        public string Text { get; set; }
        public bool Bold { get; set; }
        public bool DW { get; set; }
        public bool DH { get; set; }
    }

    public class ReceiptCustomer
    {
        public string Name { get; set; }
        public string Profession { get; set; }
        public string VatId { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string TaxOffice { get; set; }
    }
}

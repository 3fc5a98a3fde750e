/*
 * Request and response shapes for placing an order. The request carries the items, invoice plan,
 * payments, delivery and bonus details, and items may nest through SubItems. The response extends
 * KReply with the ids that were created.
 */
using System;
using System.Collections.Generic;
using static FenteTia.Models.Customer;

namespace FenteTia.Models
{
    public class ExecuteOrderRequest
    {
        /// <summary>
        /// Default is true
        /// </summary>
        public bool PrintOrder { get; set; } = true;
        /// <summary>
        /// Required yet nullable: an initializer must name it, but may set it to null.
        /// </summary>
        public required int? TableId { get; set; }
        public required List<ExecuteOrderRequestItem> OrderItems { get; set; }
        /// <summary>
        /// Required, so every initializer must supply a Guid.
        /// </summary>
        public required Guid UniqueId { get; set; }
        public string OrderComments { get; set; }
        public ExecuteOrderRequestInvoice IssueInvoiceInfo { get; set; }
        public int NumberOfPeople { get; set; }
        public ProgramType ProgramType { get; set; }
        public ExecuteOrderDeliveryType DeliveryType { get; set; }
        public bool SelfPrint { get; set; }
        /// <summary>
        /// SelfPrint and WaitReceiptToComplete default to false, unlike PrintOrder.
        /// </summary>
        public bool WaitReceiptToComplete { get; set; }
        
        #region Delivery info
        public int? CustomerId { get; set; }
        #endregion

        #region Room Service info
        public string RoomName { get; set; }
        #endregion

        /// <summary>
        /// Only send this when the invoice is not paid 100% inside the pos. 
        /// </summary>
        public int? LoyaltyCardId { get; set; }
        public SelectionBonus SelectedBonus { get; set; }
        /// <summary>
        /// Null unless set; nothing in this class checks it against the current time.
        /// </summary>
        public DateTime? ExecuteOrderAt { get; set; }

        /// <summary>
        /// Used by Professional Applications
        /// Leave empty to get the default one defined in the POS
        /// </summary>
        public int? PricelistId { get; set; }
        
    }

    public class ExecuteOrderRequestItem
    {
        public required int ProductId { get; set; }
        public required decimal Qnt { get; set; }
        /// <summary>
        /// Required and non-nullable in type, so initializers must set it, though an empty array
        /// satisfies the type.
        /// </summary>
        public required ExtraModel[] Extras { get; set; }
        public required Guid UniqueID { get; set; }
        /// <summary>
        /// Nullable, so a missing price stays distinct from a price of 0.
        /// </summary>
        public decimal? UnitGrossPrice { get; set; }
        public int? Position { get; set; }
        /// <summary>
        /// Free text , Kitchen printer and Kitchen metric will print this.  
        /// </summary>
        public string Descr { get; set; }
        /// <summary>
        /// DiscountPercent and DiscountAmount both default to 0; nothing here stops both being set
        /// together.
        /// </summary>
        public decimal DiscountPercent { get; set; }
        public decimal DiscountAmount { get; set; }
        public int? DiscountId { get; set; }
        public int? SubOrderNo { get; set; }
        public short? PIATO { get; set; }
        public bool KERASMA { get; set; }
        public int? IdBonus { get; set; }
        public int? BonusBlock { get; set; }
        /// <summary>
        /// Uses the same item type, so items can nest to any depth; it is null when no sub-items
        /// are given.
        /// </summary>
        public IEnumerable<ExecuteOrderRequestItem> SubItems { get; set; }
    }

    public class ExecuteOrderRequestInvoice
    {
        public int? InvoiceSeriesId { get; set; }
        public ExecuteOrderRequestInvoicePlan InvoiceIssuePlan { get; set; }
        public Payment[] Payments { get; set; }
    }

    public class ExecuteOrderResponse : KReply
    {
        public int? OrderId { get; set; }
        public int? InvoiceId { get; set; }
        /// <summary>
        /// One Guid for each queued invoice; null unless set.
        /// </summary>
        public Guid[] InvoiceQueueIds { get; set; }
    }
}

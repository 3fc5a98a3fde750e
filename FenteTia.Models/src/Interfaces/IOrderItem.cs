using System;
using System.Collections.Generic;

namespace FenteTia.Models.Interfaces
{
    /// <summary>
    /// One order line as exchanged with the server.
    /// </summary>
    public interface IOrderItem
    {
        /// <summary>
        /// Gets or sets the product id.
        /// </summary>
        /// <value>
        /// The product id.
        /// </value>
        int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the order uid.
        /// </summary>
        /// <value>
        /// The order uid.
        /// </value>
        string OrderUID { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>
        /// The qnt.
        /// </value>
        decimal Qnt { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is free of charge.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is free of charge; otherwise, <c>false</c>.
        /// </value>
        bool IsFreeOfCharge { get; set; }

        /// <summary>
        /// Gets or sets the order time.
        /// </summary>
        /// <value>
        /// The order time.
        /// </value>
        DateTime OrderTime { get; set; }

        /// <summary>
        /// Gets or sets the list position in order.
        /// </summary>
        /// <value>
        /// The position in list.
        /// </value>
        short PositionInList { get; set; }

        /// <summary>
        /// Gets or sets the discount amount.
        /// </summary>
        /// <value>
        /// The discount amount.
        /// </value>
        decimal DiscountAmount { get; set; }

        /// <summary>
        /// Gets or sets the discount percent.
        /// </summary>
        /// <value>
        /// The discount percent.
        /// </value>
        decimal DiscountPercent { get; set; }

        /// <summary>
        /// Gets or sets the unit price.
        /// </summary>
        /// <value>
        /// The unit price.
        /// </value>
        decimal UnitPrice { get; set; }

        /// <summary>
        /// Extras priced per line.
        /// </summary>
        IEnumerable<IOrderExtra> Extras { get; set; }

        /// <summary>
        /// Points and AppliedBonusId belong to the bonus selection applied to this line.
        /// </summary>
        int Points { get; set; }

        int AppliedBonusId { get; set; }

        /// <summary>
        /// Gets or sets the plate order.
        /// </summary>
        /// <value>
        /// The plate order.
        /// </value>
        byte PlateOrder { get; set; }

        /// <summary>
        /// Gets or sets the split bill.
        /// </summary>
        /// <value>
        /// The split bill.
        /// </value>
        short SplitBill { get; set; }

        /// <summary>
        /// Gets or sets the sub items.
        /// </summary>
        /// <value>
        /// The sub items.
        /// </value>
        IEnumerable<IOrderItem> SubItems { get; set; }
    }
}

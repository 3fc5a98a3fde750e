namespace FenteTia.Models.Interfaces
{
    /// <summary>
    /// Extra attached to an order item.
    /// </summary>
    public interface IOrderExtra
    {
        /// <summary>
        /// Gets or sets the product extra id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        int Id { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>
        /// The qnt.
        /// </value>
        decimal Qnt { get; set; }

        /// <summary>
        /// Gets or sets the unit price.
        /// </summary>
        /// <value>
        /// The u price.
        /// </value>
        decimal UPrice { get; set; }

        /// <summary>
        /// Gets or sets the modif.
        /// </summary>
        /// <value>
        /// The modif.
        /// </value>
        string Modif { get; set; }

        /// <summary>
        /// Gets the final price.
        /// </summary>
        /// <value>
        /// The f price.
        /// </value>
        decimal FPrice { get; }
    }
}

namespace FenteTia.Models
{
    /// <summary>
    /// A product of the catalogue. The catalogue files are read with default (case-sensitive) JSON
    /// options, so the property names are the JSON names.
    /// </summary>
    public class ProductModel : PropertyChangedBase
    {
        public int id { get; set; }
        public string charcode { get; set; }
        public string perig { get; set; }
        public double price { get; set; }
        /// <summary>
        /// Price columns; a price list selects one by ColumnValue ("timhm" + ColumnValue).
        /// </summary>
        public decimal timhm1 { get; set; }
        public decimal timhm2 { get; set; }
        public decimal timhm3 { get; set; }
        public decimal timhm4 { get; set; }
        public ProductPriceListModel[] UnitPrices { get; set; }
        public int idfpa { get; set; }
        /// <summary>
        /// The product's group (category).
        /// </summary>
        public int idomades { get; set; }
        /// <summary>
        /// The product's unit.
        /// </summary>
        public int idmonad { get; set; }
        /// <summary>
        /// Sort order inside the group.
        /// </summary>
        public int OrderInOmad { get; set; }
        public string ColorHex { get; set; }
        public string ImageUrl { get; set; }
        public ExtraModel[] Extras { get; set; }
        /// <summary>
        /// Shown for dine-in, take-away and delivery orders.
        /// </summary>
        public bool ShowPPC { get; set; }
        public bool ShowTogo { get; set; }
        public bool ShowDelivery { get; set; }
        public bool IsMenu { get; set; }
        public bool Weighted { get; set; }
        /// <summary>
        /// A zero price is meant; otherwise a zero price is asked from the user.
        /// </summary>
        public bool ZeroPrice { get; set; }
        public ProductLanguage[] Descriptions { get; set; }
    }

    /// <summary>
    /// The price of a product in one price column.
    /// </summary>
    public class ProductPriceListModel
    {
        /// <summary>
        /// "timhm1" to "timhm4".
        /// </summary>
        public string Column { get; set; }
        public decimal Price { get; set; }
        public int idFpa { get; set; }
    }
}

namespace FenteTia.Models
{
    /// <summary>
    /// A table of the table plan.
    /// </summary>
    public class TableModel
    {
        public int Id { get; set; }
        public string Caption { get; set; }
        /// <summary>
        /// The floor (FLATS.Id) the table stands on.
        /// </summary>
        public int iFlat { get; set; }
        /// <summary>
        /// Seats.
        /// </summary>
        public short MaxATOMA { get; set; }
        /// <summary>
        /// Where the table stands on its floor's plan and how big it is, in plan units.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// 0 a rectangular table, 1 a round one.
        /// </summary>
        public byte Shape { get; set; }
    }

    /// <summary>
    /// Sales of one table: what is still unpaid on it.
    /// </summary>
    public class TableSummaryModel
    {
        public int TableId { get; set; }
        public int TableNo { get; set; }
        public string TableCaption { get; set; }
        public decimal UnpaidTotal { get; set; }
    }

    public class TownModel
    {
        public int Id { get; set; }
        public string perig { get; set; }
        public string PostalCode { get; set; }
    }
}

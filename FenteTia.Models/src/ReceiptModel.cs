namespace FenteTia.Models
{
    /// <summary>
    /// Asks for a receipt of a table's order.
    /// </summary>
    public class ReceiptModel
    {
        public TableOrderId TableOrder { get; set; }
        public EkdoshType ReceiptType { get; set; }
        public ProgramType ProgramType { get; set; }
    }

    /// <summary>
    /// A table, and one of its orders when OrderId is set.
    /// </summary>
    public class TableOrderId
    {
        public int TableId { get; set; }
        public int? OrderId { get; set; }

        public static TableOrderId FromTableId(int tableId) => new TableOrderId { TableId = tableId };
    }
}

/*
 * Settable data for one header line: its Text, a Bold flag, DW and DH flags, and an Aligment.
 */
namespace PrisaRix.Hardware.Fiscal
{
    public class FiscalHeaderLine
    {
        public string Text { get; set; }
        public bool Bold { get; set; }
        public bool DW  { get; set; }
        public bool DH { get; set; }
        public FiscalHeaderLineAligment Aligment { get; set; }
    }
}

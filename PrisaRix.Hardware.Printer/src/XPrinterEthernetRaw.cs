/*
 * Adds nothing of its own: printing and closing come from RawPrinterBase.
 */
namespace PrisaRix.Hardware.Printer
{
    /// <summary>
    /// XPrinter打印机实例
    /// </summary>
    public class XPrinterEthernetRaw : RawPrinterBase
	{
		public XPrinterEthernetRaw(ICommunicator communicator) : base(communicator)
		{
		}
    }
}

/*
 * Configures AndroidUsbPrinterBase with a fixed USB device name and widens rendering to 576 with
 * the matching screen size.
 */
using PrisaRix.Templates;

namespace LanvaVel.Peripherals.Printer
{
    internal class TelpoK8KioskPrinter : AndroidUsbPrinterBase
    {
        public TelpoK8KioskPrinter() : base("/dev/bus/usb/001/005")
        {
        }

        protected override int PaperSize => 576;

        protected override ScreenSizes ScreenSize => ScreenSizes.Size576x688;
    }
}

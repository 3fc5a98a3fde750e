/*
 * Configures AndroidUsbPrinterBase with a fixed USB device name as the DeviceList key, keeping the
 * base 384-wide paper and screen size.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using FenteTia.Models;
using Microsoft.Maui.ApplicationModel;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Printer;
using PrisaRix.Templates;
using SkiaSharp;

namespace LanvaVel.Peripherals.Printer
{
    internal class TelpoK20KioskPrinter : AndroidUsbPrinterBase
    {
        public TelpoK20KioskPrinter() : base("/dev/bus/usb/005/003")
        {
        }
    }
}

/*
 * Prints to a USB printer found by its device name. InitializeAsync looks the name up in the
 * system UsbManager's device list and opens it through the nested CSNUSBIO, which claims an
 * interface that has bulk in and out endpoints. PrintJobAsync decodes the job data as a UTF-8
 * template and renders it to a bitmap at the PaperSize and ScreenSize, which subclasses may
 * override. PrintImageAsync encodes that bitmap as an ESC/POS black-and-white image and writes it
 * in packet-sized chunks. A detach broadcast for the same device name, or any failed write, closes
 * CSNUSBIO, and the next PrintImageAsync then initializes again.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using FenteTia.Models;
using Microsoft.Maui.Animations;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Printer;
using PrisaRix.Templates;
using SkiaSharp;
using System.Text;

namespace LanvaVel.Peripherals.Printer
{
    internal class AndroidUsbPrinterBase : ISelfPrinter
    {
        /// <summary>
        /// Always reports paper present; no paper sensor is read.
        /// </summary>
        public bool IsPaperEnd => false;

        /// <summary>
        /// Null until the first InitializeAsync, and replaced with a new instance on each later
        /// call.
        /// </summary>
        private CSNUSBIO usbio;
        private UsbManager usbManager;
        private UsbDevice usbDevice;
        /// <summary>
        /// Used as the key into UsbManager.DeviceList, which Android keys by device name.
        /// </summary>
        private readonly string usbDeviceId;

        public AndroidUsbPrinterBase(string usbDeviceId)
        {
            this.usbDeviceId = usbDeviceId;
        }

        /// <summary>
        /// Success only means the lookup and construction did not throw. Open's bool result is not
        /// checked, so a device that failed to open shows up later as Write returning -1.
        /// </summary>
        public Task<PrintResult> InitializeAsync()
        {
            try
            {
                var context = Android.App.Application.Context;

                usbManager = (UsbManager)context.GetSystemService(Context.UsbService);
                usbDevice = usbManager.DeviceList[usbDeviceId];
                usbio = new();
                // Open catches its own errors, including a null device, and reports them only
                // through its return value.
                usbio.Open(usbManager, usbDevice, Android.App.Application.Context);

                return Task.FromResult(PrintResult.Success);
            }
            catch (Exception)
            {
                // Any exception from the service lookup, the device list or construction ends
                // here.
                return Task.FromResult(PrintResult.BadPrinter);
            }
        }

        /// <summary>
        /// Reports success without sending anything to the printer.
        /// </summary>
        public Task<PrintResult> PaperFeedAsync(int lines)
        {
            return Task.FromResult(PrintResult.Success);
        }

        /// <summary>
        /// The whole image is encoded into memory before any byte is sent, so an encoding error
        /// returns InvalidData with no partial output on paper.
        /// </summary>
        public async Task<PrintResult> PrintImageAsync(SKBitmap image)
        {
            try
            {
                // Initialization runs while usbio is null or not open, so a connection closed by
                // a detach or a failed write is opened again.
                if (usbio == null || !usbio.IsOpened)
                {
                    await InitializeAsync();
                }

                var escposImage = new ESCPOSImageGenerator(image.Width, image.Height, ESCPOSImageGenerator.ColorType.CT_BLACK_WHITE);

                using (var mem = new MemoryStream())
                {
                    // Begin writes the image header and Process appends the pixel data from the
                    // bitmap's pixel span. Both must target the same stream, in this order.
                    escposImage.Begin(mem);
                    escposImage.Process(image.GetPixelSpan(), mem);

                    var data = mem.ToArray();
                    // Write returns -1 rather than throwing on failure, when nothing reached the
                    // printer.
                    if (usbio.Write(data, 0, data.Length) < 0)
                        return PrintResult.BadPrinter;

                    // Five CR LF pairs advance the paper before the cut command is sent.
                    for (var i = 0; i < 5; ++i)
                    {
                        usbio.Write([0x0D, 0x0A]);
                    }

                    usbio.Write([0x1B, 0x6D]); // ESC m --> Feed and Cut

                    return PrintResult.Success;
                }
            }
            catch (Exception)
            {
                // Any exception, whether from encoding or from the USB calls, maps to InvalidData
                // rather than BadPrinter.
                return PrintResult.InvalidData;
            }
        }

        /// <summary>
        /// PrintJob.Data holds UTF-8 template text, which is filled from BindingData when the
        /// bitmap is rendered.
        /// </summary>
        public Task<PrintResult> PrintJobAsync(PrintJob printJob)
        {
            BitmapGenerator generator = new BitmapGenerator(PaperSize, ScreenSize);
            string template = Encoding.UTF8.GetString(printJob.Data);
            return PrintImageAsync(generator.Generate(template, printJob.BindingData));
        }

        /// <summary>
        /// Width passed to BitmapGenerator. A subclass for wider paper overrides this together with
        /// ScreenSize.
        /// </summary>
        protected virtual int PaperSize => 384;
        protected virtual ScreenSizes ScreenSize => ScreenSizes.Size384x688;

        /// <summary>
        /// Releases only the USB connection through Close.
        /// </summary>
        public void Dispose()
        {
            usbio?.Close();
        }

        /// <summary>
        /// Owns one claimed USB interface and its bulk endpoints. isReadyRW gates every write, and
        /// isOpened is what the printer class checks before reinitializing.
        /// </summary>
        public class CSNUSBIO
        {
            private UsbEndpoint usbEndpointOut;
            private UsbEndpoint usbEndpointIn;
            private UsbDeviceConnection usbDeviceConnection;

            private bool isOpened;
            /// <summary>
            /// Set only after the interface is claimed, and cleared by Close. Write checks it
            /// before each chunk.
            /// </summary>
            private bool isReadyRW;

            public bool IsOpened => isOpened;

            private List<byte> rxBuffer = [];
            private ICSNIOCallBack cb;

            /// <summary>
            /// Zero while a write runs, then the Unix time in milliseconds after the last write
            /// that completed.
            /// </summary>
            private long idleTime;

            private string name;
            /// <summary>
            /// Device name of the opened device. The detach receiver compares it to decide whether
            /// to close this instance.
            /// </summary>
            public string address;
            private Context context;
            private readonly BroadcastReceiver receiver;
            private readonly IntentFilter filter;

            /// <summary>
            /// The receiver keeps a reference to this instance so a detach can call Close. It is
            /// registered in Open and unregistered in Close.
            /// </summary>
            public CSNUSBIO()
            {
                receiver = new UsbBroadcastReceiver(this);
                filter = new IntentFilter(UsbManager.ActionUsbDeviceDetached);
            }

            /// <summary>
            /// Adds the detach action only if the filter lacks it, so the action never appears
            /// twice.
            /// </summary>
            void RegisterReceiver()
            {
                if (!filter.HasAction(UsbManager.ActionUsbDeviceDetached))
                {
                    filter.AddAction(UsbManager.ActionUsbDeviceDetached);
                }
                context.RegisterReceiver(receiver, filter);
            }

            void UnregisterReceiver()
            {
                context.UnregisterReceiver(receiver);
            }

            /// <summary>
            /// Every failure is thrown and caught inside, so callers get only the bool. A second
            /// Open on an instance that is already open returns true without reopening.
            /// </summary>
            public bool Open(UsbManager manager, UsbDevice device, Context mContext)
            {
                try
                {
                    if (isOpened) throw new Exception("Already open");
                    if (mContext == null) throw new Exception("Null Pointer mContext");
                    context = mContext;
                    if (device == null) throw new Exception("Null Pointer device");
                    address = device.DeviceName;
                    name = $"VID{device.VendorId}PID{device.ProductId}";
                    isReadyRW = false;

                    // Permission is only checked here, never requested; without it Open returns
                    // false.
                    if (!manager.HasPermission(device)) throw new Exception("No Permission");

                    UsbEndpoint epOut = null;
                    UsbEndpoint epIn = null;
                    UsbInterface uif = null;

                    // An interface qualifies when it is the device's only interface, or when its
                    // class is Printer and its subclass equals the UsbClass.Audio value. The
                    // endpoints are reset for each qualifying interface, so in and out always come
                    // from the same interface.
                    for (int i = 0; i < device.InterfaceCount; i++)
                    {
                        uif = device.GetInterface(i);
                        if (uif != null)
                        {
                            if (device.InterfaceCount <= 1 || (uif.InterfaceClass == UsbClass.Printer && uif.InterfaceSubclass == UsbClass.Audio))
                            {
                                epOut = null;
                                epIn = null;

                                // Keeps the last bulk OUT and the last bulk IN endpoint seen, and
                                // stops once both are set.
                                for (int j = 0; j < uif.EndpointCount; j++)
                                {
                                    UsbEndpoint ep = uif.GetEndpoint(j);
                                    if (ep.Direction == UsbAddressing.Out && ep.Type == UsbAddressing.XferBulk)
                                    {
                                        epOut = ep;
                                    }
                                    else if (ep.Direction == UsbAddressing.In && ep.Type == UsbAddressing.XferBulk)
                                    {
                                        epIn = ep;
                                    }
                                    if (epOut != null && epIn != null) break;
                                }
                                if (epOut != null && epIn != null) break;
                            }
                        }
                    }

                    // uif holds the last interface examined even when none qualified, so the
                    // endpoint checks are what reject such a device.
                    if (uif == null || epOut == null || epIn == null) throw new Exception("No Endpoint");

                    usbDeviceConnection = manager.OpenDevice(device);
                    if (usbDeviceConnection == null) throw new Exception("Open Device Failed");

                    // Passing true forces the claim. On failure the connection is closed before
                    // the throw so it is not left open.
                    if (!usbDeviceConnection.ClaimInterface(uif, true))
                    {
                        usbDeviceConnection.Close();
                        throw new Exception("ClaimInterface Failed");
                    }

                    usbEndpointOut = epOut;
                    usbEndpointIn = epIn;

                    isReadyRW = true;

                    // The receiver is registered only here, after success, which matches Close
                    // unregistering only while isReadyRW is true.
                    if (isReadyRW)
                    {
                        rxBuffer.Clear();
                        RegisterReceiver();
                    }

                    isOpened = isReadyRW;
                }
                catch (Exception)
                {
                }

                return isOpened;
            }

            /// <summary>
            /// Closes the connection first in every case. The thrown exceptions then stop early, so
            /// a second Close reaches only the null-checked Close call and never unregisters the
            /// receiver twice.
            /// </summary>
            public void Close()
            {
                try
                {
                    usbDeviceConnection?.Close();

                    if (!isReadyRW) throw new Exception();
                    usbEndpointOut = null;
                    usbEndpointIn = null;
                    usbDeviceConnection = null;

                    UnregisterReceiver();
                    isReadyRW = false;
                    if (!isOpened) throw new Exception();
                    isOpened = false;
                }
                catch (Exception)
                {
                }
            }

            public int Write(byte[] buffer)
            {
                return Write(buffer, 0, buffer.Length);
            }

            /// <summary>
            /// Sends count bytes starting at offset, in chunks no larger than the OUT endpoint's
            /// max packet size, each with an unbounded timeout. For example, 150 bytes at 64 per
            /// packet go out as 64, 64 and 22. Returns the number of bytes written, or -1 when not
            /// ready or after any failure.
            /// </summary>
            public int Write(byte[] buffer, int offset, int count)
            {
                if (!isReadyRW) return -1;

                int totalwrite = 0;
                try
                {
                    {
                        idleTime = 0;
                        while (totalwrite < count)
                        {
                            // Rechecked on every chunk, so a detach handled between chunks stops
                            // the loop.
                            if (!isReadyRW) throw new Exception("Not Ready For Read Write");

                            int len = Math.Min(usbEndpointOut.MaxPacketSize, count - totalwrite);
                            byte[] temp = new byte[len];
                            Array.Copy(buffer, offset + totalwrite, temp, 0, temp.Length);

                            int writeSize = usbDeviceConnection.BulkTransfer(usbEndpointOut, temp, temp.Length, Int32.MaxValue);
                            if (writeSize < 0) throw new Exception("Write Failed");

                            // A short transfer advances only by what was sent, so the remainder is
                            // copied again on the next pass.
                            totalwrite += writeSize;
                        }
                        idleTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    }
                }
                catch (Exception)
                {
                    // Any failure closes the whole connection, which makes IsOpened false, so the
                    // next print initializes again.
                    Close();
                    totalwrite = -1;
                }

                return totalwrite;
            }
        }

        /// <summary>
        /// Closes its CSNUSBIO when the detached device's name matches that instance's address,
        /// ignoring case; detaches of other devices are ignored.
        /// </summary>
        public class UsbBroadcastReceiver : BroadcastReceiver
        {
            private readonly CSNUSBIO csnusbio;

            public UsbBroadcastReceiver(CSNUSBIO csnusbio)
            {
                this.csnusbio = csnusbio;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                string action = intent.Action;
                if (UsbManager.ActionUsbDeviceDetached.Equals(action))
                {
                    UsbDevice device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);
                    if (device != null && device.DeviceName.Equals(csnusbio.address, StringComparison.OrdinalIgnoreCase)) csnusbio.Close();
                }
            }
        }

        public interface ICSNIOCallBack
        {
            void OnOpen();

            void OnOpenFailed();

            void OnClose();
        }
    }
}

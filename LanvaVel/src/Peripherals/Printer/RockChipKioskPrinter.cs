/*
 * Prints to the first attached USB device whose manufacturer name contains "printer", ignoring
 * case, through a nested CSNUSBIO that claims an interface with bulk in and out endpoints.
 * PrintJobAsync renders the UTF-8 template from the job to a 576-wide bitmap. PrintImageAsync
 * reinitializes whenever the connection is missing or closed, then encodes the bitmap as ESC/POS
 * black and white. It writes the image in packet-sized chunks and follows it with line feeds and a
 * cut command. A matching detach broadcast or any failed write closes the connection.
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
    internal class RockChipKioskPrinter : ISelfPrinter
    {
        public bool IsPaperEnd => false;

        /// <summary>
        /// Null until the first InitializeAsync, and replaced with a new instance on each later
        /// call.
        /// </summary>
        private CSNUSBIO usbio;
        private UsbManager usbManager;
        private UsbDevice usbDevice;

        /// <summary>
        /// Returns Success even when no device matched or Open returned false; such failures appear
        /// later as Write returning -1.
        /// </summary>
        public Task<PrintResult> InitializeAsync()
        {
            try
            {
                var context = Android.App.Application.Context;

                usbManager = (UsbManager)context.GetSystemService(Context.UsbService);
                // A null ManufacturerName is skipped through the ?. and == true check. The first
                // match in enumeration order wins, and FirstOrDefault gives null when nothing
                // matches.
                usbDevice = usbManager.DeviceList.Where(x => x.Value.ManufacturerName?.ToLower().Contains("printer") == true)
                    .Select(x => x.Value)
                    .FirstOrDefault();
                usbio = new();
                // Open catches its own errors, including a null device, and reports them only
                // through its bool result.
                usbio.Open(usbManager, usbDevice, Android.App.Application.Context);

                return Task.FromResult(PrintResult.Success);
            }
            catch (Exception)
            {
                // Any exception from the service lookup, the device search or construction lands
                // here.
                return Task.FromResult(PrintResult.BadPrinter);
            }
        }

        public Task<PrintResult> PaperFeedAsync(int lines)
        {
            // Reports success without sending anything to the printer.
            return Task.FromResult(PrintResult.Success);
        }

        public async Task<PrintResult> PrintImageAsync(SKBitmap image)
        {
            try
            {
                // Initialization runs while usbio is null or not open, so a connection closed by a
                // detach or a failed write, or never opened, is opened again.
                if (usbio == null || !usbio.IsOpened)
                {
                    await InitializeAsync();
                }

                var escposImage = new ESCPOSImageGenerator(image.Width, image.Height, ESCPOSImageGenerator.ColorType.CT_BLACK_WHITE);

                using (var mem = new MemoryStream())
                {
                    // Header first, then the pixel data from the bitmap's pixel span, both into
                    // the same memory stream.
                    escposImage.Begin(mem);
                    escposImage.Process(image.GetPixelSpan(), mem);

                    var data = mem.ToArray();
                    // Write returns -1 on failure instead of throwing.
                    if (usbio.Write(data, 0, data.Length) < 0)
                        return PrintResult.BadPrinter;

                    // Five CR LF pairs advance the paper before the cut.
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
                // Any exception, from encoding or USB, maps to InvalidData.
                return PrintResult.InvalidData;
            }
        }

        public Task<PrintResult> PrintJobAsync(PrintJob printJob)
        {
            // Paper width and screen size are fixed here rather than taken from the job.
            BitmapGenerator generator = new BitmapGenerator(576, ScreenSizes.Size576x688);
            string template = Encoding.UTF8.GetString(printJob.Data);
            return PrintImageAsync(generator.Generate(template, printJob.BindingData));
        }

        public void Dispose()
        {
            // Releases only the USB connection.
            usbio?.Close();
        }

        /// <summary>
        /// Holds one claimed USB interface with its bulk endpoints. isReadyRW gates writes, and
        /// isOpened tells the printer class whether to reinitialize.
        /// </summary>
        public class CSNUSBIO
        {
            private const string TAG = "CSNUSBIO";

            private UsbEndpoint usbEndpointOut;
            private UsbEndpoint usbEndpointIn;
            private UsbDeviceConnection usbDeviceConnection;

            private bool isOpened;
            /// <summary>
            /// True only between a successful claim and Close, and checked by Write before each
            /// chunk.
            /// </summary>
            private bool isReadyRW;

            public bool IsOpened => isOpened;

            private List<byte> rxBuffer = [];
            private ICSNIOCallBack cb;

            /// <summary>
            /// Zero during a write, then the Unix time in milliseconds once a write finishes.
            /// </summary>
            private long idleTime;

            private string name;
            /// <summary>
            /// Name of the opened device, compared by the detach receiver.
            /// </summary>
            public string address;
            private Context context;
            private readonly BroadcastReceiver receiver;
            private readonly IntentFilter filter;

            /// <summary>
            /// The receiver holds this instance so a detach can close it. It is registered in Open
            /// and unregistered in Close.
            /// </summary>
            public CSNUSBIO()
            {
                receiver = new UsbBroadcastReceiver(this);
                filter = new IntentFilter(UsbManager.ActionUsbDeviceDetached);
            }

            /// <summary>
            /// The detach action is added only when missing, so the filter never holds it twice.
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
            /// Failures are thrown and caught inside, so the caller sees only the bool. Calling
            /// Open again on an open instance returns true and changes nothing.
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

                    // Permission must already be granted; it is not requested here.
                    if (!manager.HasPermission(device)) throw new Exception("No Permission");

                    UsbEndpoint epOut = null;
                    UsbEndpoint epIn = null;
                    UsbInterface uif = null;

                    // An interface qualifies when it is the device's only one, or has the Printer
                    // class with a subclass equal to UsbClass.Audio. Both endpoints reset per
                    // qualifying interface, so they always belong to one interface.
                    for (int i = 0; i < device.InterfaceCount; i++)
                    {
                        uif = device.GetInterface(i);
                        if (uif != null)
                        {
                            if (device.InterfaceCount <= 1 || (uif.InterfaceClass == UsbClass.Printer && uif.InterfaceSubclass == UsbClass.Audio))
                            {
                                epOut = null;
                                epIn = null;

                                // Keeps the last bulk OUT and last bulk IN endpoints, breaking out
                                // as soon as both are found.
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

                    // uif still holds the last interface examined when none qualified, so the null
                    // endpoints are what reject that case.
                    if (uif == null || epOut == null || epIn == null) throw new Exception("No Endpoint");

                    usbDeviceConnection = manager.OpenDevice(device);
                    if (usbDeviceConnection == null) throw new Exception("Open Device Failed");

                    // A forced claim. If it fails, the connection is closed before throwing.
                    if (!usbDeviceConnection.ClaimInterface(uif, true))
                    {
                        usbDeviceConnection.Close();
                        throw new Exception("ClaimInterface Failed");
                    }

                    usbEndpointOut = epOut;
                    usbEndpointIn = epIn;

                    isReadyRW = true;

                    // The receiver is registered only after success; Close unregisters it only
                    // while isReadyRW is true.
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
            /// Always closes the connection first. The thrown exceptions then skip the rest, so a
            /// repeated Close does nothing more and the receiver is unregistered once.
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
            /// Writes count bytes from offset, in pieces of at most the OUT endpoint's max packet
            /// size, with an unbounded timeout per transfer. A 100-byte buffer with 64-byte packets
            /// goes out as 64 then 36. Returns the bytes sent, or -1 if not ready or after any
            /// failure.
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
                            // Checked per chunk, so a detach between chunks ends the write.
                            if (!isReadyRW) throw new Exception("Not Ready For Read Write");

                            int len = Math.Min(usbEndpointOut.MaxPacketSize, count - totalwrite);
                            byte[] temp = new byte[len];
                            Array.Copy(buffer, offset + totalwrite, temp, 0, temp.Length);

                            int writeSize = usbDeviceConnection.BulkTransfer(usbEndpointOut, temp, temp.Length, Int32.MaxValue);
                            if (writeSize < 0) throw new Exception("Write Failed");

                            // Advances by the bytes actually transferred; any unsent part is
                            // retried on the next pass.
                            totalwrite += writeSize;
                        }
                        idleTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    }
                }
                catch (Exception)
                {
                    // A failure closes the connection, so IsOpened turns false and the next print
                    // reinitializes.
                    Close();
                    totalwrite = -1;
                }

                return totalwrite;
            }
        }

        /// <summary>
        /// Closes its CSNUSBIO when a detached device's name matches the stored address, ignoring
        /// case.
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

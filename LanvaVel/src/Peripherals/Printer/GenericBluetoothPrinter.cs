/*
 * Prints to a Bluetooth printer at a fixed MAC address over a raw BluetoothRawDevice connection.
 * The first PrintImageAsync runs InitializeAsync, which creates the device and sends a
 * buffer-clear command and a feed-and-cut command. After that, each image is encoded as ESC/POS on
 * a background task while the connection opens, then written to the output stream between buffer
 * clears. PrintAsync and GetOutputStreamAsync each connect on demand whenever the device is not
 * connected, and Dispose disposes the device.
 */
using FenteTia.Models;
using PrisaRix.Hardware.Bluetooth;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Printer;
using PrisaRix.Templates;
using SkiaSharp;
using System.Text;

namespace LanvaVel.Peripherals.Printer
{
    internal class GenericBluetoothPrinter : ISelfPrinter
    {
        public bool IsPaperEnd => false;

        private bool isInitialized;
        private readonly string macAddress;
        private readonly ScreenSizes size;
        private BluetoothRawDevice bluetoothDevice;

        /// <summary>
        /// Passed to ConnectAsync on every connect attempt.
        /// </summary>
        private int TimeOut = 5000;

        public GenericBluetoothPrinter(string macAddress, ScreenSizes size)
        {
            this.macAddress = macAddress;
            this.size = size;
        }

        /// <summary>
        /// The results of both sends are not checked, and isInitialized becomes true either way.
        /// </summary>
        public async Task<PrintResult> InitializeAsync()
        {
            bluetoothDevice ??= new BluetoothRawDevice();
            await PrintAsync([0x1B, 0x40]); // ESC @ --> Clear Buffer
            await PrintAsync([0x1B, 0x6D]); // ESC m --> Feed and Cut
            isInitialized = true;
            return PrintResult.Success;
        }

        public Task<PrintResult> PrintJobAsync(PrintJob printJob)
        {
            // Any size not listed falls back to 384.
            int paperSize = size switch
            {
                ScreenSizes.Size384x688 => 384,
                ScreenSizes.Size576x688 => 576,
                ScreenSizes.Size792x688 => 832,
                _ => 384,

            };

            BitmapGenerator generator = new BitmapGenerator(paperSize, size);
            string template = Encoding.UTF8.GetString(printJob.Data);
            return PrintImageAsync(generator.Generate(template, printJob.BindingData));
        }

        public Task<PrintResult> PaperFeedAsync(int lines)
        {
            return Task.FromResult(PrintResult.Success);
        }

        public async Task<PrintResult> PrintImageAsync(SKBitmap image)
        {
            if (!isInitialized)
            {
                await InitializeAsync();
            }

            using var mem = new MemoryStream();
            var escposImage = new ESCPOSImageGenerator(image.Width, image.Height, ESCPOSImageGenerator.ColorType.CT_BLACK_WHITE);

            // Encoding runs on another thread while the connection is opened. It is awaited before
            // the null check so it finishes before mem is disposed on any return path.
            var processTask = Task.Factory.StartNew(() =>
            {
                escposImage.Begin(mem);
                escposImage.Process(image.GetPixelSpan(), mem);
            });

            var printStream = await GetOutputStreamAsync();
            await processTask;
            if (printStream == null) return PrintResult.BadPrinter;

            await printStream.WriteAsync(new byte[] { 0x1B, 0x40 }); // ESC @ --> Clear Buffer
            await printStream.FlushAsync();
            // Rewinds the stream, since the encoder left the position at its end.
            mem.Position = 0;
            await mem.CopyToAsync(printStream);
            await printStream.FlushAsync();
            await printStream.WriteAsync(new byte[] { 0x0D, 0x0A, 0x0D, 0x0A });
            await printStream.WriteAsync(new byte[] { 0x1B, 0x40 }); // ESC @ --> Clear Buffer
            await printStream.FlushAsync();

            return PrintResult.Success;
        }

        protected async Task<PrintResult> PrintAsync(byte[] buffer)
        {
            // Connects first if needed, passing a new random Guid on each attempt; each send gets
            // its own 5-second cancellation.
            if (macAddress == null) return PrintResult.BadPrinter;

            try
            {
                if (!bluetoothDevice.IsConnected())
                {
                    await bluetoothDevice.ConnectAsync(macAddress, Guid.NewGuid(), TimeOut);
                }
                await bluetoothDevice.SendAsync(buffer, new CancellationTokenSource(5000).Token);
                return PrintResult.Success;
            }
            catch (Exception)
            {
                return PrintResult.BadPrinter;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when there is no address or the connect fails;
        /// PrintImageAsync maps null to BadPrinter.
        /// </summary>
        protected async Task<Stream> GetOutputStreamAsync()
        {
            try
            {
                if (macAddress == null) return null;

                if (!bluetoothDevice.IsConnected())
                {
                    await bluetoothDevice.ConnectAsync(macAddress, Guid.NewGuid(), TimeOut);
                }
                return bluetoothDevice.GetOutputStream();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose()
        {
            bluetoothDevice?.Dispose();
        }
    }
}

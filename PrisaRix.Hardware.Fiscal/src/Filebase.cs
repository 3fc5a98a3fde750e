/*
 * Meets the fiscal printer contract by writing command text to a file instead of talking to a
 * device. SendReceiptAsync joins strings from overridable builders in a fixed order: items, one
 * discount-total string, footers, then payments. It adds no separators, so derived builders must
 * add their own terminators. ZReportAsync writes the Z command string. Both pass through
 * CreateFile, which encodes the text with the configured Encoding and reports success as a bool.
 * Open, close and drawer calls succeed without doing anything, and most other operations throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using PrisaRix.Hardware.Logging;

namespace PrisaRix.Hardware.Fiscal
{
    public abstract class Filebase : IFiscalPrinter, IDisposable
    {
        /// <summary>
        /// Path pattern in which each "*" is replaced by a random number whenever a file is
        /// written.
        /// </summary>
        protected string sPath;
        protected Encoding Encoding;

        /// <summary>
        /// Because the constructor is internal, only types inside this assembly can derive from the
        /// class.
        /// </summary>
        internal Filebase(string filepath, Encoding encoding) 
        {
            this.sPath = filepath;
            this.Encoding = encoding;
        }

        public string LastCommandError => throw new System.NotSupportedException();

        public bool SupportsInvoice => false;

        public ILogger Logger { get; set; }

        public Task CloseAsync() => Task.CompletedTask;

        public Task<FiscalError> FiscalReportAsync(int fromZ, int toZ)
        {
            throw new System.NotSupportedException();
        }

        public Task<FiscalError> FiscalReportAsync(DateTime from, DateTime to)
        {
            throw new System.NotSupportedException();
        }

        public Task<string> GetVersionAsync() => throw new System.NotSupportedException();

        public Task<bool> OpenAsync() => Task.FromResult(true);

        public Task OpenDrawerAsync() => Task.CompletedTask;

        public Task<IEnumerable<FiscalDepartment>> ReadFiscalDepartmentsAsync() => throw new System.NotSupportedException();

        public Task<IEnumerable<FiscalHeaderLine>> ReadFiscalHeadersAsync() => throw new System.NotSupportedException();

        public Task<string> SendRawCommandAsync(string command) => throw new System.NotSupportedException();

        public async virtual Task<FiscalError> SendReceiptAsync(Receipt receipt)
        {
            var sb = new StringBuilder();
            foreach (var item in receipt.Items)
                sb.Append(CreateReceiptItemString(item));
            sb.Append(CreateDiscountTotalString());
            foreach (var footer in receipt.Footers)
                sb.Append(CreateFooterString(footer));

            foreach (var payment in receipt.Payments)
                sb.Append(CreatePaymentsString(payment));

            // Gives None when the file was written and UnknownError when CreateFile caught an
            // exception.
            return await CreateFile(sb) ? FiscalError.None : FiscalError.UnknownError;
        }

        public Task<bool> TestAsync() => throw new System.NotSupportedException();

        public Task<bool> WriteFiscalDepartmentsAsync(IEnumerable<FiscalDepartment> fiscalDepartments) => throw new System.NotSupportedException();

        public Task<bool> WriteFiscalHeadersAsync(IEnumerable<FiscalHeaderLine> fiscalHeaders) => throw new System.NotSupportedException();

        public Task<FiscalError> XReportAsync() => throw new System.NotSupportedException();

        public async Task<FiscalError> ZReportAsync() =>  (await CreateFile(CreateZCommandString())) ? FiscalError.None : FiscalError.UnknownError;

        protected async virtual Task<bool> CreateFile(StringBuilder? text)
        {
            try
            {
                // One draw from 1 to 9999 replaces every "*". Unlike NewFilePath, this method
                // deletes a file that already has that name and writes a new one in its place.
                var filepath = sPath.Replace("*", new Random().Next(1, 10000).ToString());
                if(File.Exists(filepath)) File.Delete(filepath);
                using(FileStream sourceStream = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                {
                    // A null text throws here, and the catch turns that into a false result.
                    var bytes = Encoding.GetBytes(text.ToString());
                    await sourceStream.WriteAsync(bytes, 0, bytes.Length);
                    await sourceStream.FlushAsync();
                }
                return true;
            }
            catch(Exception ex) 
            {
                // Logger is optional; without one, a failure shows only as the false result.
                Logger?.LogEvent(ex.Message, LogType.Error, LogDirection.In);
                return false;
            }
        }

        /// <summary>
        /// Each "*" in the path becomes a random number from 1 to 9999; a name already taken by a
        /// pending file is drawn again. A path without "*" is returned as is.
        /// </summary>
        protected string NewFilePath()
        {
            string path = sPath.Replace("*", new Random().Next(1, 10000).ToString());
            while (sPath.Contains('*') && File.Exists(path))
                path = sPath.Replace("*", new Random().Next(1, 10000).ToString());
            return path;
        }

        protected virtual StringBuilder CreateReceiptItemString(ReceiptItem item)
        {
            var sb = new StringBuilder();
            // Only the unit price is written. For example, a UnitPrice of 3.5 yields "%SALE3.50".
            sb.Append("%SALE");
            // "F2" with the invariant culture writes no group separators and always a "." decimal
            // mark, whatever the machine's locale.
            sb.Append(item.UnitPrice.ToString("F2", CultureInfo.InvariantCulture));
            return sb;
        }

        protected virtual StringBuilder CreateFooterString(ReceiptFooter footer)
        {
            var sb = new StringBuilder();
            // A null footer Text yields just "FM|".
            sb.Append($"FM|{footer.Text}");
            return sb;
        }

        protected virtual StringBuilder CreatePaymentsString(ReceiptPayment payment)
        {
            var sb = new StringBuilder();
            // The payment's own values are ignored, so every payment adds the same "CR|2".
            sb.Append("CR|2");
            return sb;
        }

        protected virtual StringBuilder CreateZCommandString() => new StringBuilder($"RP|2");
        /// <summary>
        /// Empty by default, so in the base format the footers follow the last item directly.
        /// </summary>
        protected virtual StringBuilder CreateDiscountTotalString() => new StringBuilder(string.Empty);

        /// <summary>
        /// There is nothing to release, because CreateFile closes its stream before it returns.
        /// </summary>
        public void Dispose()
        {
        }

        public Task<bool> ConfirmZReportAsync() => throw new System.NotSupportedException();

        public Task<bool> RefuseZReportAsync() => throw new System.NotSupportedException();
    }
}

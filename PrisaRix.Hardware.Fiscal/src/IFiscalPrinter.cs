/*
 * Contracts for fiscal printer drivers: IFiscalPrinter takes whole Receipt objects, reports and
 * device setup, IRawFiscalPrinter builds a receipt call by call, and
 * IAutoDiscoverableFiscalPrinter finds devices. Receipt and report calls answer with a
 * FiscalError, most other calls with a bool. The example program opens a printer with OpenAsync
 * before SendReceiptAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrisaRix.Hardware.Logging;

namespace PrisaRix.Hardware.Fiscal
{
    /// <summary>
    /// What every fiscal printer driver offers: open/close, whole receipts, reports, headers and departments.
    /// </summary>
    public interface IFiscalPrinter : IDisposable
    {
        string LastCommandError { get; }
        bool SupportsInvoice { get; }
        ILogger Logger { get; set; }
        Task CloseAsync();
        Task<bool> OpenAsync();
        /// <summary>
        /// Fiscal report chosen by a range of Z report numbers; the overload below takes a date
        /// range instead.
        /// </summary>
        Task<FiscalError> FiscalReportAsync(int fromZ, int toZ);
        Task<FiscalError> FiscalReportAsync(DateTime from, DateTime to);
        Task<string> GetVersionAsync();
        Task OpenDrawerAsync();
        Task<IEnumerable<FiscalDepartment>> ReadFiscalDepartmentsAsync();
        Task<IEnumerable<FiscalHeaderLine>> ReadFiscalHeadersAsync();
        Task<string> SendRawCommandAsync(string command);
        Task<FiscalError> SendReceiptAsync(Receipt receipt);
        Task<bool> TestAsync();
        Task<bool> WriteFiscalDepartmentsAsync(IEnumerable<FiscalDepartment> fiscalDepartments);
        Task<bool> WriteFiscalHeadersAsync(IEnumerable<FiscalHeaderLine> fiscalHeaders);
        Task<FiscalError> XReportAsync();
        Task<FiscalError> ZReportAsync();
        Task<bool> ConfirmZReportAsync();
        Task<bool> RefuseZReportAsync();
    }

    /// <summary>
    /// A receipt sent step by step: items, adjustments, customer, payments, footers, then the end.
    /// </summary>
    public interface IRawFiscalPrinter
    {
        /// <summary>
        /// Only this and EndReceiptAsync answer with a FiscalError here, so an item can report a
        /// case such as PaperEnd; the other steps return a bool.
        /// </summary>
        Task<FiscalError> SendReceiptItemAsync(ReceiptItem receiptItem);
        /// <summary>
        /// Total and item adjustments come in four pairs, discount and surcharge on the total or an
        /// item, each as an amount or a percent, with a description.
        /// </summary>
        Task<bool> SendDiscountOnTotalAsync(decimal amount, string discountDesc);
        Task<bool> SendDiscountPercentOnTotalAsync(decimal percent, string discountDesc);
        Task<bool> SendDiscountItemAsync(decimal amount, string discountDesc);
        Task<bool> SendDiscountPercentItemAsync(decimal percent, string discountDesc);
        Task<bool> SendSurchargeOnTotalAsync(decimal amount, string surchargeDesc);
        Task<bool> SendSurchargePercentOnTotalAsync(decimal percent, string surchargeDesc);
        Task<bool> SendSurchargeItemAsync(decimal amount, string surchargeDesc);
        Task<bool> SendSurchargePercentItemAsync(decimal percent, string surchargeDesc);
        Task<bool> SendCustomerAsync(ReceiptCustomer customer);
        Task<bool> SendPaymentAsync(ReceiptPayment payment);
        Task<bool> SendFootersAsync(List<ReceiptFooter> footers);
        Task<bool> SendCommentsAsync(List<ReceiptFooter> comments);
        Task<bool> CancelAsync();
        Task<FiscalError> EndReceiptAsync();
    }

    public interface IAutoDiscoverableFiscalPrinter
    {
        /// <summary>
        /// specific_id is optional and defaults to null.
        /// </summary>
        Task<IEnumerable<AutoDiscoveryResult>> AutoDiscovery(int timeout, string specific_id = null);
    }

    /// <summary>
    /// None is 0, so a default FiscalError value means no error.
    /// </summary>
    public enum FiscalError
    {
        None = 0,
        PaperEnd,
        ZRequired,
        UnknownError,
        CommunicationError,
        InternalError
    }
}

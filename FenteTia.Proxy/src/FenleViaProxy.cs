using FenteTia.Models;
using FenteTia.Models.Kitchen;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenteTia.Proxy
{
    /// <summary>
    /// The app's calls to the back-office server. Every call goes through api, so its endpoint is
    /// the method's name without "Async" (GetKKAsync posts to BaseUrl + "GetKK"). A call with one
    /// model argument posts that model; any other call posts its arguments as a JSON object keyed
    /// by the parameter names. The server's answer is the JSON of the return type.
    /// </summary>
    public class FenleViaProxy : IDisposable
    {
        public Api api;

        /// <summary>
        /// The base url is http://{server}:31514/FENLEVIA/. The credentials are sent as
        /// Basic "{Username}:{IdUser}:{hardwareId}", the station in its own header.
        /// </summary>
        public FenleViaProxy(string baseurl, string hardwareId, string applicationName, TimeSpan timeout)
        {
            api = new Api(baseurl, hardwareId, applicationName, timeout) { HeaderVersion = 2 };
        }

        public string Username
        {
            get => api.UserName;
            set => api.UserName = value;
        }

        public string IdUser
        {
            get => api.Password;
            set => api.Password = value;
        }

        #region Setup and updates

        /// <summary>
        /// The setup values with these ids, in the same order.
        /// </summary>
        public async Task<string[]> GetSetupAsync(params int[] ids)
        {
            return await api.PostDictionary<string[]>(new Dictionary<string, object> { { "ids", ids } });
        }

        public async Task<KStatus> GetStatusAsync()
        {
            return await api.PostDictionary<KStatus>(new Dictionary<string, object>());
        }

        public async Task<long> GetLastMobileXAndroidUpdateSizeAsync()
        {
            return await api.PostDictionary<long>(new Dictionary<string, object>());
        }

        /// <summary>
        /// Up to limit bytes of the update file, starting at seed.
        /// </summary>
        public async Task<byte[]> GetLastMobileXAndroidUpdateAsync(long seed, int limit)
        {
            return await api.PostDictionary<byte[]>(new Dictionary<string, object> { { "seed", seed }, { "limit", limit } });
        }

        public async Task ReleaseHardwareAsync(string hardwareId)
        {
            await api.PostData(new Dictionary<string, object> { { "hardwareId", hardwareId } });
        }

        public async Task<Languages[]> GetLanguageDescr()
        {
            return await api.PostDictionary<Languages[]>(new Dictionary<string, object>());
        }

        #endregion

        #region Catalogue and stock

        public async Task<ProductModel[]> GetProductsAsync(int limit)
        {
            return await api.PostDictionary<ProductModel[]>(new Dictionary<string, object> { { "limit", limit } });
        }

        public async Task<T> GetProductAsync<T>(int id)
        {
            return await api.PostDictionary<T>(new Dictionary<string, object> { { "id", id } });
        }

        public async Task<KReply> SaveProductAsync(ProductModel product)
        {
            return await api.PostData<ProductModel, KReply>(product);
        }

        public async Task<PricelistModel[]> GetAllTimokatAsync()
        {
            return await api.PostDictionary<PricelistModel[]>(new Dictionary<string, object>());
        }

        /// <summary>
        /// Stock marks: 3 bytes a product (Int16 product id, little-endian, and its status), or the
        /// single byte '$' without permission.
        /// </summary>
        public async Task<byte[]> GetITEMS_APOTHEMA()
        {
            return await api.PostDictionary<byte[]>(new Dictionary<string, object>());
        }

        public async Task<Discount[]> GetAllDiscounts2Async(ProgramType program)
        {
            return await api.PostDictionary<Discount[]>(new Dictionary<string, object> { { "program", program } });
        }

        #endregion

        #region Floors, tables and catalogue files

        public async Task<FLATS[]> GetFlatsAsync()
        {
            return await api.PostDictionary<FLATS[]>(new Dictionary<string, object>());
        }

        /// <summary>
        /// Every table of every floor, with its place on the floor plan.
        /// </summary>
        public async Task<TableModel[]> GetTablesAsync()
        {
            return await api.PostDictionary<TableModel[]>(new Dictionary<string, object>());
        }

        /// <summary>
        /// The state (enumFREE) of every table on this floor; idFlat -1 means all floors.
        /// </summary>
        public async Task<TableStatus[]> GetTablesStateAsync(int idFlat)
        {
            return await api.PostDictionary<TableStatus[]>(new Dictionary<string, object> { { "idFlat", idFlat } });
        }

        /// <summary>
        /// The categories with their texts in this language; idLang null gives the default texts.
        /// </summary>
        public async Task<CategoryModel[]> GetCategoriesAsync(int? idLang)
        {
            return await api.PostDictionary<CategoryModel[]>(new Dictionary<string, object> { { "idLang", idLang } });
        }

        /// <summary>
        /// Every product with its texts in this language; idLang null gives the default texts.
        /// </summary>
        public async Task<ProductModel[]> GetItemsAsync(int? idLang)
        {
            return await api.PostDictionary<ProductModel[]>(new Dictionary<string, object> { { "idLang", idLang } });
        }

        #endregion

        #region Orders

        public async Task<KReply> DoParag2Async(int idTrap, List<ParagItemModel> items, ParagExtraField extraInfo)
        {
            return await api.PostDictionary<KReply>(new Dictionary<string, object> { { "idTrap", idTrap }, { "items", items }, { "extraInfo", extraInfo } });
        }

        /// <summary>
        /// A take-away order; Err holds the new bill's id.
        /// </summary>
        public async Task<KReply> FastRetailAsync(bool print, ParagItemModel[] items, FieldTagsModel[] tags, ParagExtraField extraInfo)
        {
            return await api.PostDictionary<KReply>(new Dictionary<string, object> { { "print", print }, { "items", items }, { "tags", tags }, { "extraInfo", extraInfo } });
        }

        public async Task<KReply> ChangeItemAsync(ParagItemModel[] items, ProgramType program)
        {
            return await api.PostDictionary<KReply>(new Dictionary<string, object> { { "items", items }, { "program", program } });
        }

        /// <summary>
        /// The lines of an order: for the Restaurant program logarId is a table's id (the lines of its
        /// open order), otherwise the order's own id.
        /// </summary>
        public async Task<TranstrExtendedModel[]> GetKATAST_TRAPAsync(int logarId, ProgramType program)
        {
            return await api.PostDictionary<TranstrExtendedModel[]>(new Dictionary<string, object> { { "logarId", logarId }, { "program", program } });
        }

        /// <summary>
        /// The order's lines with the discount applied; reply holds them as JSON.
        /// </summary>
        public async Task<ProgramLibResponseModel> PreviewCustoEkptosiAsync(int discountId, ParagItemModel[] items, ProgramType program)
        {
            return await api.PostDictionary<ProgramLibResponseModel>(new Dictionary<string, object> { { "discountId", discountId }, { "items", items }, { "program", program } });
        }

        /// <summary>
        /// Moves sent lines to another table's order (opened for them when the table is free).
        /// </summary>
        public async Task<KReply> MoveTableItemsAsync(MoveTableItemsRequest request)
        {
            return await api.PostData<MoveTableItemsRequest, KReply>(request);
        }

        /// <summary>
        /// Closes the table's order; lines still unpaid need the right to close without payment.
        /// </summary>
        public async Task<KReply> CloseTableAsync(int tableId)
        {
            return await api.PostDictionary<KReply>(new Dictionary<string, object> { { "tableId", tableId } });
        }

        public async Task<TableSummaryModel[]> GetCumulativeSalesPerTable(int flatId, int companyId, string url, string user)
        {
            return await api.PostDictionary<TableSummaryModel[]>(new Dictionary<string, object> { { "flatId", flatId }, { "companyId", companyId }, { "url", url }, { "user", user } });
        }

        #endregion

        #region Receipts and printing

        public async Task<KReply> ReceiptAsync(ReceiptModel receipt)
        {
            return await api.PostData<ReceiptModel, KReply>(receipt);
        }

        /// <summary>
        /// Prints lines of an order as a draft bill; nothing is issued or changed.
        /// </summary>
        public async Task<KReply> DraftPrintAsync(DraftPrintRequest request)
        {
            return await api.PostData<DraftPrintRequest, KReply>(request);
        }

        public async Task<KReply> EkdoshAllApodeikseisAsync()
        {
            return await api.PostDictionary<KReply>(new Dictionary<string, object>());
        }

        /// <summary>
        /// The print jobs waiting for this device.
        /// </summary>
        public async Task<KReply> GetPendingPrintsAsync()
        {
            return await api.PostDictionary<KReply>(new Dictionary<string, object>());
        }

        public async Task<IssueReceiptResponse> IssueReceiptAsync(IssueReceiptRequest request)
        {
            return await api.PostData<IssueReceiptRequest, IssueReceiptResponse>(request);
        }

        public async Task<ReceiptIssueStatus?> GetReceiptStatus(Guid queuedId)
        {
            return await api.PostDictionary<ReceiptIssueStatus?>(new Dictionary<string, object> { { "queuedId", queuedId } });
        }

        public async Task<ProviderSignatureDto> GetReceiptPaymentStatusAsync(Guid queuedId)
        {
            return await api.PostDictionary<ProviderSignatureDto>(new Dictionary<string, object> { { "queuedId", queuedId } });
        }

        public async Task SetReceiptPaymentAsync(Guid queuedId, CardPaymentInfoDto paymentInfo)
        {
            await api.PostData(new Dictionary<string, object> { { "queuedId", queuedId }, { "paymentInfo", paymentInfo } });
        }

        public async Task<KKModel[]> GetKKAsync(bool onlyActive)
        {
            return await api.PostDictionary<KKModel[]>(new Dictionary<string, object> { { "onlyActive", onlyActive } });
        }

        public async Task<CreditCard[]> GetCreditCardsAsync()
        {
            return await api.PostDictionary<CreditCard[]>(new Dictionary<string, object>());
        }

        #endregion

        #region Customers

        public async Task<Customer> GetCustomerByIdAsync(int id)
        {
            return await api.PostDictionary<Customer>(new Dictionary<string, object> { { "id", id } });
        }

        public async Task<Customer[]> GetAllPelatsAsync(int offset, int limit, string filter)
        {
            return await api.PostDictionary<Customer[]>(new Dictionary<string, object> { { "offset", offset }, { "limit", limit }, { "filter", filter } });
        }

        /// <summary>
        /// The new customer's id, or "$" and a message when it was not saved.
        /// </summary>
        public async Task<string> SaveNewPelatAsync(Customer customer)
        {
            return await api.PostData<Customer, string>(customer);
        }

        /// <summary>
        /// Looks the VAT number up in the public registry.
        /// </summary>
        public async Task<Customer> SearchCustomerOnLineAsync(string afm)
        {
            return await api.PostDictionary<Customer>(new Dictionary<string, object> { { "afm", afm } });
        }

        #endregion

        #region Shifts, reports and close day

        public async Task<KReply> CheckinUserAsync(int sessionId, string userPass, string adminPass, decimal amount)
        {
            return await api.PostDictionary<KReply>(new Dictionary<string, object> { { "sessionId", sessionId }, { "userPass", userPass }, { "adminPass", adminPass }, { "amount", amount } });
        }

        /// <summary>
        /// ReplyCode 300 on the first try asks for a confirmation; the call is then repeated with
        /// firstTry false.
        /// </summary>
        public async Task<KReply> CheckOutAsync(string password, decimal amount, string adminPassword, bool firstTry)
        {
            return await api.PostDictionary<KReply>(new Dictionary<string, object> { { "password", password }, { "amount", amount }, { "adminPassword", adminPassword }, { "firstTry", firstTry } });
        }

        public async Task<decimal> GetUserCheckoutCash2Async(string password)
        {
            return await api.PostDictionary<decimal>(new Dictionary<string, object> { { "password", password } });
        }

        public async Task<TMHMATA_REST[]> GetTMHMATAAsync()
        {
            return await api.PostDictionary<TMHMATA_REST[]>(new Dictionary<string, object>());
        }

        /// <summary>
        /// reply holds the report text as Base64 UTF-8, or "$" and a message. department -1 shows it
        /// on screen only.
        /// </summary>
        public async Task<ProgramLibResponseModel> GetReportAsync(SelectedPrint report, bool reset, bool byCheckin, int department, string[] serviceTypes, params object[] extra)
        {
            return await api.PostDictionary<ProgramLibResponseModel>(new Dictionary<string, object> { { "report", report }, { "reset", reset }, { "byCheckin", byCheckin }, { "department", department }, { "serviceTypes", serviceTypes }, { "extra", extra } });
        }

        public async Task<string> ExecuteExtraCommandAsync(string command, params string[] args)
        {
            return await api.PostDictionary<string>(new Dictionary<string, object> { { "command", command }, { "args", args } });
        }

        /// <summary>
        /// Starts the close of the day; GetCommandStateAsync(requestId) tells when it is ready.
        /// </summary>
        public async Task CloseDayAsync(DateTime date, int requestId)
        {
            await api.PostData(new Dictionary<string, object> { { "date", date }, { "requestId", requestId } });
        }

        public async Task<ReplyMessage> GetCommandStateAsync(int requestId)
        {
            return await api.PostDictionary<ReplyMessage>(new Dictionary<string, object> { { "requestId", requestId } });
        }

        #endregion

        #region Users, kitchen and queue

        /// <summary>
        /// The user whose password this is, or null; then api.LastRequestErrorCode is 401 for a
        /// password no user has, or 428 when the user has to check in before working.
        /// </summary>
        public async Task<SERVIT> LoginAsync(string password)
        {
            return await api.PostDictionary<SERVIT>(new Dictionary<string, object> { { "password", password } });
        }

        public async Task<SERVIT[]> GetUsersAsync(UserType type)
        {
            return await api.PostDictionary<SERVIT[]>(new Dictionary<string, object> { { "type", type } });
        }

        /// <summary>
        /// An empty answer means done.
        /// </summary>
        public async Task<string> SetOrderKitchenReadyAsync(int orderNo)
        {
            return await api.PostDictionary<string>(new Dictionary<string, object> { { "orderNo", orderNo } });
        }

        /// <summary>
        /// An empty answer means done.
        /// </summary>
        public async Task<string> AddOrderToCustomerQueueMonitorAsync(int orderNo)
        {
            return await api.PostDictionary<string>(new Dictionary<string, object> { { "orderNo", orderNo } });
        }

        public async Task CallWaiterAsync(CallWaiterRequest request)
        {
            await api.PostData(request);
        }

        /// <summary>
        /// The kitchen's open orders in these departments; orderIds null means all of them. HTTP 429
        /// means the licences are used up.
        /// </summary>
        public async Task<KitchenLOGAR[]> GetKitchenListAsync(int[] orderIds, IEnumerable<int> departments, bool onlyPending, int limit)
        {
            return await api.PostDictionary<KitchenLOGAR[]>(new Dictionary<string, object> { { "orderIds", orderIds }, { "departments", departments }, { "onlyPending", onlyPending }, { "limit", limit } });
        }

        public async Task<KitchenTmhmata[]> GetKitchenTmhmataAsync()
        {
            return await api.PostDictionary<KitchenTmhmata[]>(new Dictionary<string, object>());
        }

        /// <summary>
        /// Sets how much of each line is ready.
        /// </summary>
        public async Task<bool> PlusItemKichenReadyAsync(KitchenItemAmount[] items)
        {
            return await api.PostData<KitchenItemAmount[], bool>(items);
        }

        #endregion

        #region Messages

        /// <summary>
        /// The messages the user sent or was sent, oldest first, in the shape of T (the chat's
        /// message: Id, SenderId, SenderName, ReceiverId, Text, TimeAdded, Readed, Sent).
        /// </summary>
        public async Task<T[]> GetMessagesAsync<T>()
        {
            return await api.PostDictionary<T[]>(new Dictionary<string, object>());
        }

        /// <summary>
        /// Sends a message to ReceiverId; the answer is the message as kept, with its id, sender and time.
        /// </summary>
        public async Task<T> SendMessageAsync<T>(T message)
        {
            return await api.PostData<T, T>(message);
        }

        #endregion

        public void Dispose()
        {
            api?.Dispose();
        }
    }
}

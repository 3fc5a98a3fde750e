// Stand-in for the back-office server (FENLEVIA) that the app reaches through FenteTia.Proxy's
// FenleViaProxy, FenteTia.Notifications and FenteTia.Discovery, on loopback only:
//   HTTP  127.0.0.1:31514 /FENLEVIA/{call}  one POST per FenleViaProxy member (its name without "Async"),
//                                           kiosk/order, and GET Images/… (blank placeholders)
//   TCP   127.0.0.1:1050                    the notifications hub
//   UDP   127.0.0.1:31514                   the discovery answer to "FENLEVIA_DISCOVER"
// Settings (command line --Name=value): HttpPort, NotifyPort, DiscoveryPort (0 = any free port), Seed (path of the seed JSON).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using FenteTia.Models;
using FenteTia.Models.Kitchen;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace FenleViaServer;

public sealed class FenleViaServerHost : IAsyncDisposable
{
    static readonly Dictionary<string, Func<ServerState, Call, object>> Routes = new(StringComparer.OrdinalIgnoreCase)
    {
        // Setup and updates
        ["GetSetup"] = (s, c) => s.GetSetup(c.Arg<int[]>("ids")),
        ["GetStatus"] = (s, c) => s.Seed.Version,
        ["GetLastMobileXAndroidUpdateSize"] = (s, c) => s.GetUpdateSize(),
        ["GetLastMobileXAndroidUpdate"] = (s, c) => s.GetUpdateChunk(c.Arg<long>("seed"), c.Arg<int>("limit")),
        // This stand-in gives out no licence seats, so there is none to free.
        ["ReleaseHardware"] = (s, c) => null,
        ["GetLanguageDescr"] = (s, c) => s.Seed.Languages,
        // Catalogue and stock
        ["GetProducts"] = (s, c) => s.GetProducts(c.Arg<int>("limit")),
        ["GetProduct"] = (s, c) => s.Seed.Products.FirstOrDefault(p => p.id == c.Arg<int>("id")),
        ["SaveProduct"] = (s, c) => s.SaveProduct(c.As<ProductModel>()),
        ["GetAllTimokat"] = (s, c) => s.Seed.Pricelists,
        ["GetITEMS_APOTHEMA"] = (s, c) => s.GetStockMarks(),
        ["GetAllDiscounts2"] = (s, c) => s.Seed.Discounts,
        // Floors, tables and catalogue files
        ["GetFlats"] = (s, c) => s.Seed.Flats,
        ["GetTables"] = (s, c) => s.Seed.Tables,
        ["GetTablesState"] = (s, c) => s.TablesState(c.Arg<int>("idFlat")),
        ["GetCategories"] = (s, c) => s.GetCategories(c.Arg<int?>("idLang")),
        ["GetItems"] = (s, c) => s.GetItems(c.Arg<int?>("idLang")),
        // Orders
        ["DoParag2"] = (s, c) => s.DoParag2(c.Arg<int>("idTrap"), c.Arg<List<ParagItemModel>>("items"), c.Arg<ParagExtraField>("extraInfo"), c),
        ["FastRetail"] = (s, c) => s.FastRetail(c.Arg<bool>("print"), c.Arg<ParagItemModel[]>("items"), c.Arg<FieldTagsModel[]>("tags"), c.Arg<ParagExtraField>("extraInfo"), c),
        ["ChangeItem"] = (s, c) => s.ChangeItem(c.Arg<ParagItemModel[]>("items"), c),
        ["GetKATAST_TRAP"] = (s, c) => s.GetCheckLines(c.Arg<int>("logarId"), c.Arg<ProgramType>("program")),
        ["PreviewCustoEkptosi"] = (s, c) => s.PreviewDiscount(c.Arg<int>("discountId"), c.Arg<ParagItemModel[]>("items")),
        ["MoveTableItems"] = (s, c) => s.MoveTableItems(c.As<MoveTableItemsRequest>(), c),
        ["CloseTable"] = (s, c) => s.CloseTable(c.Arg<int>("tableId"), c),
        ["GetCumulativeSalesPerTable"] = (s, c) => s.SalesPerTable(c.Arg<int>("flatId")),
        ["kiosk/order"] = (s, c) => s.KioskOrder(c.As<ExecuteOrderRequest>(), c),
        // Receipts and printing
        ["Receipt"] = (s, c) => s.Receipt(c.As<ReceiptModel>(), c),
        ["DraftPrint"] = (s, c) => s.DraftPrint(c.As<DraftPrintRequest>()),
        ["EkdoshAllApodeikseis"] = (s, c) => s.IssueAllReceipts(c),
        ["GetPendingPrints"] = (s, c) => s.GetPendingPrints(c),
        ["IssueReceipt"] = (s, c) => s.IssueReceipt(c.As<IssueReceiptRequest>(), c),
        ["GetReceiptStatus"] = (s, c) => s.GetReceiptStatus(c.Arg<Guid>("queuedId")),
        ["GetReceiptPaymentStatus"] = (s, c) => s.GetReceiptPaymentStatus(c.Arg<Guid>("queuedId")),
        ["SetReceiptPayment"] = (s, c) => { s.SetReceiptPayment(c.Arg<Guid>("queuedId"), c.Arg<CardPaymentInfoDto>("paymentInfo")); return null; },
        ["GetKK"] = (s, c) => s.Seed.InvoiceSeries.Where(k => !c.Arg<bool>("onlyActive") || k.IsActive).ToArray(),
        ["GetCreditCards"] = (s, c) => s.Seed.PaymentTypes,
        // Messages
        ["GetMessages"] = (s, c) => s.GetMessages(c),
        ["SendMessage"] = (s, c) => s.SendMessage(c.As<ChatMessage>(), c),
        // Customers
        ["GetCustomerById"] = (s, c) => s.GetCustomer(c.Arg<int>("id")),
        ["GetAllPelats"] = (s, c) => s.FindCustomers(c.Arg<int>("offset"), c.Arg<int>("limit"), c.Arg<string>("filter")),
        ["SaveNewPelat"] = (s, c) => s.SaveCustomer(c.As<Customer>()),
        ["SearchCustomerOnLine"] = (s, c) => s.SearchVatRegistry(c.Arg<string>("afm")),
        // Shifts, reports and close day
        ["CheckinUser"] = (s, c) => s.CheckInUser(c.Arg<string>("userPass"), c.Arg<string>("adminPass"), c.Arg<decimal>("amount"), c),
        ["CheckOut"] = (s, c) => s.CheckOut(c.Arg<string>("password"), c.Arg<decimal>("amount"), c.Arg<string>("adminPassword"), c.Arg<bool>("firstTry")),
        ["GetUserCheckoutCash2"] = (s, c) => s.GetCheckoutCash(c.Arg<string>("password")),
        ["GetTMHMATA"] = (s, c) => s.Seed.PrintDepartments.Select(d => new TMHMATA_REST { ID = d.ID, perig = d.perig }).ToArray(),
        ["GetReport"] = (s, c) => s.GetReport(c.Arg<SelectedPrint>("report"), c.Arg<bool>("byCheckin"), c.Arg<int>("department"), c.Arg<string[]>("serviceTypes"), c.Arg<JsonElement[]>("extra"), c),
        ["ExecuteExtraCommand"] = (s, c) => s.ExecuteExtraCommand(c.Arg<string>("command"), c.Arg<string[]>("args"), c),
        ["CloseDay"] = (s, c) => { s.StartCloseDay(c.Arg<int>("requestId"), c); return null; },
        ["GetCommandState"] = (s, c) => s.GetCommandState(c.Arg<int>("requestId")),
        // Users, kitchen and queue
        ["Login"] = (s, c) => s.Login(c.Arg<string>("password")),
        ["GetUsers"] = (s, c) => s.Seed.Users.Where(u => c.Arg<UserType>("type") == UserType.ALL || u.Type == c.Arg<UserType>("type")).Cast<SERVIT>().ToArray(),
        ["SetOrderKitchenReady"] = (s, c) => s.SetOrderKitchenReady(c.Arg<int>("orderNo")),
        ["AddOrderToCustomerQueueMonitor"] = (s, c) => s.AddOrderToQueueMonitor(c.Arg<int>("orderNo")),
        ["CallWaiter"] = (s, c) => { s.CallWaiter(c.As<CallWaiterRequest>()); return null; },
        // The kitchen display needs a licence; this stand-in has none to give.
        ["GetKitchenList"] = (s, c) => Results.Json<KitchenLOGAR[]>(null, ServerState.Json, statusCode: StatusCodes.Status429TooManyRequests),
        ["GetKitchenTmhmata"] = (s, c) => s.Seed.KitchenDepartments,
        ["PlusItemKichenReady"] = (s, c) => s.PlusItemKitchenReady(c.As<KitchenItemAmount[]>()),
    };

    /// <summary>A blank 1×1 PNG, the answer for every catalogue image.</summary>
    static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/58BAwAI/AL+hc2rNAAAAABJRU5ErkJggg==");

    public WebApplication App { get; private set; }
    public ServerState State { get; private set; }
    public NotificationsHub Hub { get; private set; }
    public int HttpPort { get; private set; }
    public int DiscoveryPort => ((IPEndPoint)discovery.Client.LocalEndPoint).Port;
    public string BaseUrl => $"http://127.0.0.1:{HttpPort}/FENLEVIA/";

    UdpClient discovery;
    Timer queueWorker;

    public static async Task Main(string[] args)
    {
        await using var server = await StartAsync(args);
        Console.WriteLine($"{server.State.Seed.ServerName}: {server.BaseUrl}, notifications on 127.0.0.1:{server.Hub.Port}, discovery on udp 127.0.0.1:{server.DiscoveryPort}");
        await server.App.WaitForShutdownAsync();
    }

    public static async Task<FenleViaServerHost> StartAsync(params string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var config = builder.Configuration;
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, config.GetValue("HttpPort", 31514)));
        builder.Services.AddRequestDecompression();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);

        var server = new FenleViaServerHost();
        server.Hub = new NotificationsHub(config.GetValue("NotifyPort", 1050));
        server.State = ServerState.Load(config.GetValue("Seed", Path.Combine(AppContext.BaseDirectory, "seed.json")), server.Hub);
        var app = server.App = builder.Build();
        app.UseRequestDecompression();
        app.MapGet("/FENLEVIA/Images/{**file}", () => Results.Bytes(BlankPng, "image/png"));
        app.MapPost("/FENLEVIA/{**call}", (string call, HttpContext ctx) => server.Handle(call, ctx));
        await app.StartAsync();
        server.HttpPort = new Uri(app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First()).Port;

        server.discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, config.GetValue("DiscoveryPort", 31514)));
        _ = server.AnswerDiscovery();
        server.queueWorker = new Timer(_ => { lock (server.State) server.State.AdvanceQueue(); }, null, 300, 300);
        return server;
    }

    async Task<IResult> Handle(string call, HttpContext ctx)
    {
        if (!Routes.TryGetValue(call, out var route))
            return Results.NotFound();
        using var buffer = new MemoryStream();
        await ctx.Request.Body.CopyToAsync(buffer);
        var body = buffer.Length == 0 ? default : JsonSerializer.Deserialize<JsonElement>(buffer.ToArray());
        var headers = ctx.Request.Headers;
        // Basic "{user name}:{user id}:{hardware id}"; the station comes in its own header.
        var basic = headers.Authorization.ToString() is { } auth && auth.StartsWith("Basic ")
            ? Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).Split(':') : [];
        object result;
        lock (State)
        {
            var c = new Call
            {
                Body = body,
                User = basic.Length > 1 ? State.FindUser(basic[1]) ?? State.FindUser(basic[0]) : null,
                Device = headers["huid"].FirstOrDefault(),
                Station = int.TryParse(headers["stationId"].FirstOrDefault(), out var st) ? st : 0
            };
            result = route(State, c);
        }
        return result as IResult ?? Results.Json(result, ServerState.Json);
    }

    /// <summary>Answers each "FENLEVIA_DISCOVER" datagram with this server's name (the address is the one it answers from).</summary>
    async Task AnswerDiscovery()
    {
        var answer = JsonSerializer.SerializeToUtf8Bytes(new { Name = State.Seed.ServerName });
        while (true)
        {
            UdpReceiveResult request;
            try { request = await discovery.ReceiveAsync(); }
            catch (Exception) { return; }
            if (Encoding.ASCII.GetString(request.Buffer) == "FENLEVIA_DISCOVER")
                await discovery.SendAsync(answer, answer.Length, request.RemoteEndPoint);
        }
    }

    public async ValueTask DisposeAsync()
    {
        queueWorker?.Dispose();
        discovery?.Dispose();
        Hub?.Dispose();
        if (App != null)
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }
}

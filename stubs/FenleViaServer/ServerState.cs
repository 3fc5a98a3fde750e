// Stand-in for the back-office server's data and work: what the app's FenleViaProxy calls ask of
// it. Everything lives in memory, seeded from seed.json; every answer is computed from this state.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FenteTia.Models;
using FenteTia.Models.Kitchen;
using FenteTia.Notifications;
using FenteTia.Notifications.Models;

namespace FenleViaServer;

public class SeedUser : SERVIT
{
    public string Password { get; set; }
    public UserType Type { get; set; }
    /// <summary>The access flag string UserAccess.FromFlags reads ('1' at a position grants it).</summary>
    public string Flags { get; set; }
}

public class SeedProduct : ProductModel
{
    /// <summary>Units in stock; null when stock is not kept for the product.</summary>
    public decimal? Stock { get; set; }
    /// <summary>The print department (TMHMATA) its order slips go to.</summary>
    public int PrintDepartment { get; set; }
}

public class PrintDepartment : TMHMATA_REST
{
    /// <summary>Hardware id of the device that prints this department's slips; null: the ordering device.</summary>
    public string Device { get; set; }
}

public class Station
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class Seed
{
    public string ServerName { get; set; } = "FENLEVIA";
    public List<SeedUser> Users { get; set; } = [];
    public List<Station> Stations { get; set; } = [];
    public List<Languages> Languages { get; set; } = [];
    public List<FLATS> Flats { get; set; } = [];
    public List<TableModel> Tables { get; set; } = [];
    public List<CategoryModel> Categories { get; set; } = [];
    public List<SeedProduct> Products { get; set; } = [];
    public List<PricelistModel> Pricelists { get; set; } = [];
    public List<Discount> Discounts { get; set; } = [];
    public Dictionary<int, decimal> VatRates { get; set; } = [];
    public List<CreditCard> PaymentTypes { get; set; } = [];
    public List<KKModel> InvoiceSeries { get; set; } = [];
    public List<Customer> Customers { get; set; } = [];
    /// <summary>What the public VAT registry answers for a VAT number (SearchCustomerOnLine).</summary>
    public List<Customer> VatRegistry { get; set; } = [];
    public Dictionary<int, string> Setup { get; set; } = [];
    public List<PrintDepartment> PrintDepartments { get; set; } = [];
    public List<KitchenTmhmata> KitchenDepartments { get; set; } = [];
    /// <summary>Print templates (the PrisaRix.Templates markup) by name: Order, Bill, Receipt, Report.</summary>
    public Dictionary<string, string> Templates { get; set; } = [];
    public KStatus Version { get; set; } = new();
    /// <summary>The app update file, relative to the seed file.</summary>
    public string UpdateFile { get; set; }
}

/// <summary>Who and what sent a call: the Basic credentials' user, the huid and stationId headers, the JSON body.</summary>
public class Call
{
    public JsonElement Body { get; init; }
    public SeedUser User { get; init; }
    public string Device { get; init; }
    public int Station { get; init; }

    public T Arg<T>(string name)
    {
        if (Body.ValueKind == JsonValueKind.Object)
            foreach (var p in Body.EnumerateObject())
                if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                    return p.Value.Deserialize<T>(ServerState.Json);
        return default;
    }

    public T As<T>() => Body.ValueKind == JsonValueKind.Undefined ? default : Body.Deserialize<T>(ServerState.Json);
}

/// <summary>A chat message, in the shape the app's chat sends and reads.</summary>
public class ChatMessage
{
    public int Id { get; set; }
    public string SenderName { get; set; }
    public int SenderId { get; set; }
    public int ReceiverId { get; set; }
    public string Text { get; set; }
    public DateTime TimeAdded { get; set; }
    public bool Readed { get; set; }
    public bool Sent { get; set; }
}

public class QueuedReceipt
{
    public Guid Id { get; set; }
    public Parastatiko Doc { get; set; }
    public ReceiptIssueStatus Status { get; set; }
    public RemotePosPaymentInfoDto Pos { get; set; }
    public CardPaymentInfoDto PosResult { get; set; }
    public string Device { get; set; }
    public bool SelfPrint { get; set; }
    public int UserId { get; set; }
}

public class ServerState
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    const int OutOfStock = 20, NearEnd = 10, NearEndUnits = 5;

    public Seed Seed { get; }
    readonly string seedFolder;
    readonly NotificationsHub hub;

    public List<LogarModel> Orders { get; } = [];
    public List<QueuedReceipt> Receipts { get; } = [];
    public List<CheckIn> Shifts { get; } = [];
    public List<ChatMessage> Messages { get; } = [];
    readonly Dictionary<string, List<PrintJob>> pendingPrints = [];
    readonly Dictionary<int, ReplyMessage> commands = [];
    readonly HashSet<int> billPrinted = [];
    readonly HashSet<string> appliedOrders = [];
    int lastLogarId, lastLineId, lastOrderNo, stockSignature;
    long lastReceiptId;

    public ServerState(Seed seed, string seedFolder, NotificationsHub hub)
    {
        Seed = seed;
        this.seedFolder = seedFolder;
        this.hub = hub;
        foreach (var u in seed.Users)
            u.Access = UserAccess.FromFlags(u.Flags ?? "");
    }

    public static ServerState Load(string seedPath, NotificationsHub hub) =>
        new(JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), Json), Path.GetDirectoryName(Path.GetFullPath(seedPath)), hub);

    public SeedUser FindUser(string idOrName) =>
        int.TryParse(idOrName, out var id) ? Seed.Users.FirstOrDefault(u => u.id == id)
        : Seed.Users.FirstOrDefault(u => !string.IsNullOrEmpty(idOrName) && u.FullName == idOrName);

    SeedUser UserByPassword(string password) =>
        Seed.Users.FirstOrDefault(u => !string.IsNullOrEmpty(password) && u.Password == password);

    static string Money(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

    #region Setup, updates, catalogue

    public string[] GetSetup(int[] ids) => (ids ?? []).Select(i => Seed.Setup.TryGetValue(i, out var v) ? v : null).ToArray();

    string UpdatePath => string.IsNullOrEmpty(Seed.UpdateFile) ? null : Path.Combine(seedFolder, Seed.UpdateFile);

    public long GetUpdateSize() => UpdatePath != null && File.Exists(UpdatePath) ? new FileInfo(UpdatePath).Length : 0;

    public byte[] GetUpdateChunk(long seed, int limit)
    {
        if (GetUpdateSize() == 0 || seed < 0 || limit <= 0)
            return null;
        using var f = File.OpenRead(UpdatePath);
        f.Position = Math.Min(seed, f.Length);
        var buf = new byte[Math.Min(limit, f.Length - f.Position)];
        f.ReadExactly(buf);
        return buf;
    }

    public ProductModel[] GetProducts(int limit) => Seed.Products.Take(limit).ToArray<ProductModel>();

    SeedProduct Product(int id) => Seed.Products.FirstOrDefault(p => p.id == id);

    public KReply SaveProduct(ProductModel p)
    {
        var product = p == null ? null : Product(p.id);
        if (product == null)
            return new KReply { ReplyCode = 404, Err = "$Product not found" };
        product.perig = p.perig;
        product.timhm1 = p.timhm1;
        product.timhm2 = p.timhm2;
        product.timhm3 = p.timhm3;
        product.timhm4 = p.timhm4;
        return Ok();
    }

    /// <summary>3 bytes a product whose stock is kept and low: Int16 id (little-endian), then 20 (none left) or 10 (near the end).</summary>
    public byte[] GetStockMarks()
    {
        var marks = new List<byte>();
        foreach (var p in Seed.Products.Where(p => p.Stock <= NearEndUnits))
        {
            marks.AddRange(BitConverter.GetBytes((short)p.id));
            marks.Add((byte)(p.Stock <= 0 ? OutOfStock : NearEnd));
        }
        return marks.ToArray();
    }

    /// <summary>The order lines with the discount set: its percent, or its amount as a percent of the lines' total.</summary>
    public ProgramLibResponseModel PreviewDiscount(int discountId, ParagItemModel[] items)
    {
        var d = Seed.Discounts.FirstOrDefault(x => x.id == discountId);
        if (d == null || items == null)
            return new ProgramLibResponseModel { HasError = true, ErrorDescr = "$Discount not found" };
        var total = items.Sum(i => Gross(i.TIMHM, i.Extras, i.sngPOSOT));
        var percent = d.percent != 0 ? d.percent : total == 0 ? 0 : Math.Round(Math.Min(d.Price, total) / total * 100, 4);
        foreach (var i in items)
        {
            i.EKPTOSH_100 = percent;
            i.idDiscount = d.id;
        }
        return new ProgramLibResponseModel { reply = JsonSerializer.Serialize(items, Json) };
    }

    #endregion

    #region Printing

    PrintJob Job(string template, Dictionary<string, object> data) => new()
    {
        Id = Guid.NewGuid().ToString(),
        Type = template,
        Data = Encoding.UTF8.GetBytes(Seed.Templates.TryGetValue(template, out var t) ? t : ""),
        BindingData = data
    };

    /// <summary>
    /// A job for a department goes to the department's device, else to the sender: in the reply when
    /// the sender prints for itself, otherwise into that device's queue (GetPendingPrints).
    /// </summary>
    void Route(PrintJob job, PrintDepartment dep, Call c, bool selfPrint, List<PrintJob> reply)
    {
        var target = dep?.Device ?? c.Device ?? "";
        if (target == (c.Device ?? "") && selfPrint)
        {
            reply.Add(job);
            return;
        }
        Queue(target, job);
    }

    void Queue(string device, PrintJob job)
    {
        if (!pendingPrints.TryGetValue(device ?? "", out var list))
            pendingPrints[device ?? ""] = list = [];
        list.Add(job);
    }

    public KReply GetPendingPrints(Call c)
    {
        pendingPrints.Remove(c.Device ?? "", out var jobs);
        return Ok(jobs);
    }

    string TableCaption(LogarModel l) =>
        l.IdTRAP is int t ? Seed.Tables.FirstOrDefault(x => x.Id == t)?.Caption ?? t.ToString() : "#" + l.OrderNo;

    static Dictionary<string, object> LineData(TranstrModel t) => new()
    {
        ["Name"] = t.perig,
        ["Qty"] = t.posot.ToString("0.###", CultureInfo.InvariantCulture),
        ["Extras"] = (t as TranstrExtendedModel)?.ExtrasInlineString ?? "",
        ["Total"] = Money(t.telaxia)
    };

    /// <summary>One order slip per print department with the lines sent.</summary>
    void PrintOrder(LogarModel l, IEnumerable<TranstrModel> lines, string comments, Call c, bool selfPrint, List<PrintJob> reply)
    {
        foreach (var g in lines.GroupBy(t => Product(t.idAPOTH)?.PrintDepartment ?? 0))
        {
            var dep = Seed.PrintDepartments.FirstOrDefault(d => d.ID == g.Key);
            Route(Job("Order", new()
            {
                ["Department"] = dep?.perig ?? "",
                ["Table"] = TableCaption(l),
                ["OrderNo"] = l.OrderNo,
                ["Waiter"] = c.User?.FullName ?? "",
                ["Station"] = Seed.Stations.FirstOrDefault(s => s.Id == c.Station)?.Name ?? "",
                ["Time"] = DateTime.Now.ToString("HH:mm"),
                ["Comments"] = comments ?? "",
                ["Items"] = g.Select(LineData).ToList()
            }), dep, c, selfPrint, reply);
        }
    }

    PrintJob DocumentJob(string template, string title, LogarModel l, IEnumerable<TranstrModel> lines, decimal total) =>
        Job(template, new()
        {
            ["Title"] = title,
            ["Table"] = l == null ? "" : TableCaption(l),
            ["Date"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
            ["Items"] = lines.Select(LineData).ToList(),
            ["Total"] = Money(total)
        });

    #endregion

    #region Orders and tables

    static decimal Gross(decimal unit, ExtraModel[] extras, decimal qty) =>
        (unit + (extras?.Sum(e => e.FPrice) ?? 0)) * qty;

    KReply Ok(IEnumerable<PrintJob> jobs = null, params LogarModel[] touched) => new()
    {
        ReplyCode = 200,
        PrintJobs = jobs?.ToArray() ?? [],
        TablesStatus = touched.Where(l => l?.IdTRAP != null).Select(l => new TableStatus { TID = l.IdTRAP.Value, State = (byte)l.Free }).ToArray(),
        StockRemainingSignature = stockSignature
    };

    static KReply Refuse(int code, string err) => new() { ReplyCode = code, Err = err };

    LogarModel OpenCheck(int tableId) => Orders.FirstOrDefault(o => o.IdTRAP == tableId && o.timeclose == null);

    public enumFREE TableState(int tableId) => OpenCheck(tableId)?.Free ?? enumFREE.FREE;

    /// <summary>The state of every table on the floor (-1: every floor).</summary>
    public TableStatus[] TablesState(int idFlat) =>
        Seed.Tables.Where(t => idFlat == -1 || t.iFlat == idFlat).Select(t => new TableStatus { TID = t.Id, State = (byte)TableState(t.Id) }).ToArray();

    /// <summary>The categories with their texts in this language (null: as seeded).</summary>
    public CategoryModel[] GetCategories(int? idLang) => Seed.Categories.Select(c =>
    {
        var copy = JsonSerializer.Deserialize<CategoryModel>(JsonSerializer.Serialize(c, Json), Json);
        copy.perig = c.Descriptions?.FirstOrDefault(d => d.IdLang == idLang)?.Descr ?? c.perig;
        return copy;
    }).ToArray();

    /// <summary>Every product with its texts in this language (null: as seeded).</summary>
    public ProductModel[] GetItems(int? idLang) => Seed.Products.Select(p =>
    {
        var copy = JsonSerializer.Deserialize<ProductModel>(JsonSerializer.Serialize<ProductModel>(p, Json), Json);
        copy.perig = p.Descriptions?.FirstOrDefault(d => d.IdLang == idLang)?.Descr ?? p.perig;
        // The app reads a product's price for a price list from its UnitPrices ("timhm" + column), its plain price (kiosk tiles) from price.
        if (copy.price == 0) copy.price = (double)p.timhm1;
        copy.UnitPrices ??= [.. new[] { p.timhm1, p.timhm2, p.timhm3, p.timhm4 }.Select((price, i) => new ProductPriceListModel { Column = $"timhm{i + 1}", Price = price, idFpa = p.idfpa })];
        return copy;
    }).ToArray();

    static bool Paid(TranstrModel t) => t.HasReceipt;

    /// <summary>
    /// Open and unpaid: Green; its bill printed: Blue; partly paid: Yellow; a card payment awaited:
    /// PaymentPending. A check with nothing left to pay closes and its table is free again.
    /// </summary>
    void Refresh(LogarModel l)
    {
        var before = l.timeclose == null ? l.Free : enumFREE.FREE;
        if (l.TRANS.Count == 0 || l.TRANS.All(Paid))
        {
            l.timeclose ??= DateTime.Now;
            l.Free = enumFREE.FREE;
        }
        else if (Receipts.Any(r => r.Doc.idlogar == l.ID && r.Pos != null && r.Status < ReceiptIssueStatus.Completed))
            l.Free = enumFREE.PaymentPending;
        else if (l.TRANS.Any(Paid))
            l.Free = enumFREE.Yellow;
        else if (billPrinted.Contains(l.ID))
            l.Free = enumFREE.Blue;
        else
            l.Free = enumFREE.Green;
        l.Total = l.TRANS.Sum(t => t.telaxia);
        if (l.Free != before)
        {
            l.LastFree = before;
            if (l.IdTRAP is int t)
                NotifyTable(t, l.Free);
        }
    }

    /// <summary>A TRAPEZI frame as MainPageModel reads it: 11 bytes, table id at 6, state at 10.</summary>
    void NotifyTable(int tableId, enumFREE state)
    {
        var payload = new byte[10];
        payload[0] = (byte)NotificationMethod.Change;
        BitConverter.GetBytes(Seed.Tables.FirstOrDefault(t => t.Id == tableId)?.iFlat ?? 0).CopyTo(payload, 1);
        BitConverter.GetBytes(tableId).CopyTo(payload, 5);
        payload[9] = (byte)state;
        hub?.Publish(NotifyTypes.TRAPEZI, payload);
    }

    /// <summary>A KITCHEN frame as KitchenPageModel reads it: action, function 1 (whole order), order id.</summary>
    void NotifyKitchen(NotificationMethod action, LogarModel l)
    {
        var payload = new byte[6];
        payload[0] = (byte)action;
        payload[1] = 1;
        BitConverter.GetBytes(l.ID).CopyTo(payload, 2);
        hub?.Publish(NotifyTypes.KITCHEN, payload);
    }

    /// <summary>A CUSTOMER_QUEUE_MONITOR frame: Int32 length and the JSON of a CustomerQueueNotification.</summary>
    void NotifyQueue(LogarModel l, string status, DateTime? completed)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(new CustomerQueueNotification { OrderNo = l.OrderNo.ToString(), Status = status, Completed = completed });
        hub?.Publish(NotifyTypes.CUSTOMER_QUEUE_MONITOR, BitConverter.GetBytes(json.Length).Concat(json).ToArray());
    }

    /// <summary>"$555,id,remaining,…" for every stocked product the items need more of than is left.</summary>
    string StockShortage(IEnumerable<(int id, decimal qty)> items)
    {
        var short_ = items.GroupBy(i => i.id)
            .Select(g => (p: Product(g.Key), qty: g.Sum(x => x.qty)))
            .Where(x => x.p?.Stock != null && x.p.Stock < x.qty)
            .Select(x => $"{x.p.id},{(x.p.Stock.Value < 0 ? 0 : x.p.Stock.Value).ToString("0.###", CultureInfo.InvariantCulture)}")
            .ToList();
        return short_.Count == 0 ? null : "$555," + string.Join(",", short_);
    }

    void TakeStock(int productId, decimal qty)
    {
        var p = Product(productId);
        if (p?.Stock == null || qty == 0)
            return;
        p.Stock -= qty;
        stockSignature++;
    }

    LogarModel NewCheck(int? tableId, ServiceTypes type, short people, string guid, string comments, Call c)
    {
        var l = new LogarModel
        {
            ID = ++lastLogarId,
            IdTRAP = tableId,
            Free = enumFREE.FREE,
            ATOMA = people,
            timeopen = DateTime.Now,
            idSERVIT_OPEN = c.User?.id ?? 0,
            ServiceType = type,
            Guid = guid,
            SXOLIA = comments,
            OrderNo = ++lastOrderNo,
            TRANS = []
        };
        Orders.Add(l);
        return l;
    }

    TranstrExtendedModel AddLine(LogarModel l, int productId, string descr, decimal qty, decimal unit, ExtraModel[] extras,
        decimal discountPercent, bool treat, byte piato, byte parea, string guid, int discountId, Call c)
    {
        var p = Product(productId);
        var line = new TranstrExtendedModel
        {
            Id = ++lastLineId,
            IdLogar = l.ID,
            idAPOTH = productId,
            perig = string.IsNullOrEmpty(descr) ? p?.perig : descr,
            posot = qty,
            timhm = unit,
            Extras = extras,
            fpa100 = p != null && Seed.VatRates.TryGetValue(p.idfpa, out var vat) ? vat : 0,
            piato = piato,
            ypologar = parea,
            guid = guid,
            time1 = DateTime.Now,
            IdServit = c.User?.id ?? 0,
            iddiscount = discountId
        };
        Price(line, discountPercent, treat, c);
        l.TRANS.Add(line);
        TakeStock(productId, qty);
        return line;
    }

    void Price(TranstrExtendedModel line, decimal discountPercent, bool treat, Call c)
    {
        var gross = Gross(line.timhm, line.Extras, line.posot);
        line.telaxia = treat ? 0 : Math.Round(gross * (1 - discountPercent / 100), 2);
        line.ekpt = gross - line.telaxia;
        line.idServitkerasma = treat ? c.User?.id ?? 0 : 0;
        line.fpa = Math.Round(line.telaxia - line.telaxia / (1 + line.fpa100 / 100), 2);
    }

    /// <summary>
    /// An order line's own unit price: the order page sends TIMHM as the line's total over its quantity,
    /// its extras and discount already in it (a whole discount leaves nothing to take them from).
    /// </summary>
    static decimal UnitBeforeExtrasAndDiscount(ParagItemModel i) => i.EKPTOSH_100 >= 100 ? i.TIMHM
        : Math.Round(i.TIMHM / (1 - i.EKPTOSH_100 / 100) - (i.Extras?.Sum(e => e.FPrice) ?? 0), 4);

    /// <summary>
    /// Sends an order to a table: opens its check if none is open, adds the lines, takes the stock
    /// (refusing with $555 when it is short and the sender asks), prints the slips and tells the
    /// table's new state. An order sent again with the same OrderGuid is not added twice.
    /// </summary>
    public KReply DoParag2(int tableId, List<ParagItemModel> items, ParagExtraField extra, Call c)
    {
        extra ??= new ParagExtraField();
        if (!Seed.Tables.Any(t => t.Id == tableId))
            return Refuse(404, "$Table not found");
        if (items == null || items.Count == 0)
            return Refuse(400, "$The order is empty");
        if (items.FirstOrDefault(i => Product(i.idAPOTH) == null) is { } unknown)
            return Refuse(404, $"$Product {unknown.idAPOTH} not found");
        var l = OpenCheck(tableId);
        if (!string.IsNullOrEmpty(extra.OrderGuid) && appliedOrders.Contains(extra.OrderGuid))
            return Ok(null, l);
        if (extra.lAskForYpoloipo && StockShortage(items.Select(i => (i.idAPOTH, i.sngPOSOT))) is { } shortage)
            return Refuse(555, shortage);

        bool opened = l == null;
        l ??= NewCheck(tableId, ServiceTypes.Restaurant, (short)extra.OpenIfClosedAtoma, extra.OrderGuid, extra.OrderComments, c);
        var lines = items.Select(i => AddLine(l, i.idAPOTH, i.PERIG, i.sngPOSOT, UnitBeforeExtrasAndDiscount(i), i.Extras, i.EKPTOSH_100, i.KERASMA,
            i.PIATO, i.bYPO, i.guid, i.idDiscount, c)).ToList();
        if (!string.IsNullOrEmpty(extra.OrderGuid))
            appliedOrders.Add(extra.OrderGuid);

        var jobs = new List<PrintJob>();
        if (extra.lPrint)
            PrintOrder(l, lines, extra.OrderComments, c, extra.SelfPrint, jobs);
        if (extra.LOGARIASMOS)
        {
            billPrinted.Add(l.ID);
            Route(DocumentJob("Bill", "BILL", l, l.TRANS, l.TRANS.Sum(t => t.telaxia)), null, c, extra.SelfPrint, jobs);
        }
        Refresh(l);
        NotifyKitchen(opened ? NotificationMethod.Add : NotificationMethod.Change, l);
        return Ok(jobs, l);
    }

    /// <summary>A take-away check with no table; Err carries its id.</summary>
    public KReply FastRetail(bool print, ParagItemModel[] items, FieldTagsModel[] tags, ParagExtraField extra, Call c)
    {
        extra ??= new ParagExtraField();
        if (items == null || items.Length == 0)
            return Refuse(400, "$The order is empty");
        if (items.FirstOrDefault(i => Product(i.idAPOTH) == null) is { } unknown)
            return Refuse(404, $"$Product {unknown.idAPOTH} not found");
        if (extra.lAskForYpoloipo && StockShortage(items.Select(i => (i.idAPOTH, i.sngPOSOT))) is { } shortage)
            return Refuse(555, shortage);
        var comments = tags?.FirstOrDefault(t => t.Tag == "SXOLIA")?.Value ?? extra.OrderComments;
        var l = NewCheck(null, ServiceTypes.TakeAway, 0, extra.OrderGuid, comments, c);
        var lines = items.Select(i => AddLine(l, i.idAPOTH, i.PERIG, i.sngPOSOT, i.TIMHM, i.Extras, i.EKPTOSH_100, i.KERASMA,
            i.PIATO, i.bYPO, i.guid, i.idDiscount, c)).ToList();
        var jobs = new List<PrintJob>();
        if (print)
            PrintOrder(l, lines, comments, c, extra.SelfPrint, jobs);
        NotifyKitchen(NotificationMethod.Add, l);
        var reply = Ok(jobs, l);
        reply.Err = l.ID.ToString();
        return reply;
    }

    /// <summary>Changes lines already sent (by IdTRANS_TR): quantity, price, extras, discount, course, party; Deleted removes them.</summary>
    public KReply ChangeItem(ParagItemModel[] items, Call c)
    {
        var touched = new HashSet<LogarModel>();
        foreach (var i in items ?? [])
        {
            var l = Orders.FirstOrDefault(o => o.timeclose == null && o.TRANS.Any(t => t.Id == i.IdTRANS_TR));
            if (l == null)
                continue;
            var line = (TranstrExtendedModel)l.TRANS.First(t => t.Id == i.IdTRANS_TR);
            if (Paid(line))
                return Refuse(409, $"${line.perig}: a receipt was issued for it");
            if (i.Deleted)
            {
                l.TRANS.Remove(line);
                TakeStock(line.idAPOTH, -line.posot);
            }
            else
            {
                TakeStock(line.idAPOTH, i.sngPOSOT - line.posot);
                line.posot = i.sngPOSOT;
                line.timhm = i.TIMHM;
                line.Extras = i.Extras;
                line.piato = i.PIATO;
                line.ypologar = i.bYPO;
                line.iddiscount = i.idDiscount;
                if (!string.IsNullOrEmpty(i.PERIG))
                    line.perig = i.PERIG;
                Price(line, i.EKPTOSH_100, i.KERASMA, c);
            }
            touched.Add(l);
        }
        foreach (var l in touched)
        {
            Refresh(l);
            NotifyKitchen(l.timeclose == null ? NotificationMethod.Change : NotificationMethod.Delete, l);
        }
        return Ok(null, touched.ToArray());
    }

    /// <summary>The lines of a table's open order (Restaurant) or of the order with this id.</summary>
    public TranstrExtendedModel[] GetCheckLines(int logarId, ProgramType program) =>
        (program == ProgramType.Restaurant ? OpenCheck(logarId) : Orders.FirstOrDefault(o => o.ID == logarId))?.TRANS.Cast<TranstrExtendedModel>().ToArray() ?? [];

    /// <summary>Moves unpaid lines to the destination table's open check (opened for them when it has none).</summary>
    public KReply MoveTableItems(MoveTableItemsRequest r, Call c)
    {
        if (Seed.Tables.All(t => t.Id != r?.DestinationTableId))
            return Refuse(404, "$Table not found");
        var moving = Orders.Where(o => o.timeclose == null).SelectMany(o => o.TRANS.Select(t => (From: o, Line: t)))
            .Where(x => r.OrderItemIds?.Contains(x.Line.Id) == true).ToList();
        if (moving.Count == 0)
            return Refuse(404, "$No such lines");
        if (moving.FirstOrDefault(x => Paid(x.Line)) is { Line: not null } paid)
            return Refuse(409, $"${paid.Line.perig}: a receipt was issued for it");
        var to = OpenCheck(r.DestinationTableId) ?? NewCheck(r.DestinationTableId, ServiceTypes.Restaurant, 0, Guid.NewGuid().ToString(), null, c);
        foreach (var (from, line) in moving)
        {
            from.TRANS.Remove(line);
            line.IdLogar = to.ID;
            to.TRANS.Add(line);
        }
        var touched = moving.Select(x => x.From).Append(to).Distinct().ToArray();
        foreach (var l in touched)
            Refresh(l);
        return Ok(null, touched);
    }

    /// <summary>Closes a table's check; unpaid lines need the right to close without payment.</summary>
    public KReply CloseTable(int tableId, Call c)
    {
        var l = OpenCheck(tableId);
        if (l == null)
            return Refuse(404, "$The table has no open order");
        if (l.TRANS.Any(t => !Paid(t)) && c.User?.Access.KLEISIMO_TRAPEZIOU_XORIS_EKSOFLISH != true)
            return Refuse(409, "$The table has unpaid items");
        l.timeclose = DateTime.Now;
        l.LastFree = l.Free;
        l.Free = enumFREE.FREE;
        NotifyTable(tableId, l.Free);
        return Ok(null, l);
    }

    public TableSummaryModel[] SalesPerTable(int flatId) =>
        Seed.Tables.Where(t => t.iFlat == flatId).Select(t => new TableSummaryModel
        {
            TableId = t.Id,
            TableNo = t.Id,
            TableCaption = t.Caption,
            UnpaidTotal = OpenCheck(t.Id)?.TRANS.Where(x => !Paid(x)).Sum(x => x.telaxia) ?? 0
        }).ToArray();

    #endregion

    #region Receipts

    static decimal DocTotal(Parastatiko p) => p.ParastLines.Sum(x => x.axia + x.fpa);

    KKModel DefaultSeries() =>
        Seed.InvoiceSeries.FirstOrDefault(k => Seed.Setup.TryGetValue(13, out var code) && k.KK == code) ?? Seed.InvoiceSeries.FirstOrDefault();

    /// <summary>A receipt for the unpaid lines of a check, paid in cash.</summary>
    Parastatiko ReceiptFor(LogarModel l, KKModel series)
    {
        var lines = l.TRANS.Where(t => !Paid(t)).ToList();
        var total = lines.Sum(t => t.telaxia);
        var cash = Seed.PaymentTypes.FirstOrDefault(p => p.tropEisprType == CreditCard.CreditPaymentType.cash);
        return new Parastatiko
        {
            customer = Seed.Customers.FirstOrDefault(x => Seed.Setup.TryGetValue(38, out var id) && x.id.ToString() == id),
            idKK = series?.Id ?? 0,
            idlogar = l.ID,
            program = ProgramType.Restaurant,
            ParastLines = lines.Select(t => new ParastLine
            {
                idAPOTH = t.idAPOTH, perig = t.perig, VatId = 0, sxolia = "", posot = t.posot, IdTransTr = t.Id,
                FPA_100 = t.fpa100, fpa = t.fpa, axia = t.telaxia - t.fpa, ekpt = t.ekpt
            }).ToList(),
            payments = cash == null ? [] : [new Payment { CardId = cash.ccardid, Amount = total }]
        };
    }

    QueuedReceipt Enqueue(Parastatiko p, RemotePosPaymentInfoDto pos, bool selfPrint, Call c)
    {
        p.Id = ++lastReceiptId;
        p.IssueDate = DateTime.Now;
        p.Total = DocTotal(p);
        var r = new QueuedReceipt { Id = Guid.NewGuid(), Doc = p, Pos = pos, Device = c.Device, SelfPrint = selfPrint, UserId = c.User?.id ?? 0 };
        Receipts.Add(r);
        if (Orders.FirstOrDefault(o => o.ID == p.idlogar) is { } l)
            Refresh(l);
        return r;
    }

    /// <summary>
    /// One step of a queued receipt: Queued, Processing, Signing, then Completed, or for a remote-POS
    /// card payment WaitingPosPayment until SetReceiptPayment, CompletedPosPayment, Completed.
    /// </summary>
    public void Advance(QueuedReceipt r, List<PrintJob> reply = null)
    {
        r.Status = r.Status switch
        {
            ReceiptIssueStatus.Queued => ReceiptIssueStatus.Processing,
            ReceiptIssueStatus.Processing => ReceiptIssueStatus.Signing,
            ReceiptIssueStatus.Signing => r.Pos != null ? ReceiptIssueStatus.WaitingPosPayment : ReceiptIssueStatus.Completed,
            ReceiptIssueStatus.CompletedPosPayment => ReceiptIssueStatus.Completed,
            _ => r.Status
        };
        if (r.Status == ReceiptIssueStatus.Completed)
            Complete(r, reply);
    }

    /// <summary>Advances every receipt in the queue by one step (the queue's worker).</summary>
    public void AdvanceQueue()
    {
        foreach (var r in Receipts.Where(r => r.Status < ReceiptIssueStatus.Completed).ToList())
            Advance(r);
    }

    /// <summary>Numbers the document in its series, marks its lines paid and prints it for a device that prints for itself.</summary>
    void Complete(QueuedReceipt r, List<PrintJob> reply)
    {
        var p = r.Doc;
        var series = Seed.InvoiceSeries.FirstOrDefault(k => k.Id == p.idKK);
        if (series != null)
            p.InvoiceNo = new InvoiceNo { Type = series.KK, No = ++series.CurrentNo };
        var l = Orders.FirstOrDefault(o => o.ID == p.idlogar);
        var ids = p.ParastLines.Select(x => x.IdTransTr).ToHashSet();
        var lines = l?.TRANS.Where(t => ids.Contains(t.Id)).ToList() ?? [];
        foreach (var t in lines)
        {
            t.HasReceipt = true;
            t.IdPHEAD = p.Id;
            t.idSERVITCash = r.UserId;
            t.CreditCardId = p.payments.FirstOrDefault()?.CardId;
        }
        var job = DocumentJob("Receipt", $"{series?.Descr} {p.InvoiceNo}", l, lines, p.Total);
        if (reply != null)
            reply.Add(job);
        else if (r.SelfPrint)
            Queue(r.Device, job);
        if (l != null)
            Refresh(l);
    }

    public IssueReceiptResponse IssueReceipt(IssueReceiptRequest req, Call c)
    {
        var p = req?.Parastatiko;
        if (p == null || p.ParastLines.Count == 0)
            return new IssueReceiptResponse { ReplyCode = 400, Err = "$The document has no lines" };
        if (!Seed.InvoiceSeries.Any(k => k.Id == p.idKK))
            return new IssueReceiptResponse { ReplyCode = 404, Err = "$Unknown document series" };
        var r = Enqueue(p, req.SelfPosPayment, req.SelfPrint, c);
        if (req.WaitReceiptToComplete && r.Pos == null)
            while (r.Status != ReceiptIssueStatus.Completed)
                Advance(r);
        return new IssueReceiptResponse { ReplyCode = 200, Status = r.Status, QueuedIds = [r.Id], StockRemainingSignature = stockSignature };
    }

    public ReceiptIssueStatus? GetReceiptStatus(Guid id) => Receipts.FirstOrDefault(r => r.Id == id)?.Status;

    /// <summary>What the card terminal needs for a remote-POS payment: the amounts and the provider's signature over them.</summary>
    public ProviderSignatureDto GetReceiptPaymentStatus(Guid id)
    {
        var r = Receipts.FirstOrDefault(x => x.Id == id);
        if (r == null)
            return null;
        var cards = Seed.PaymentTypes.Where(t => t.tropEisprType == CreditCard.CreditPaymentType.card).Select(t => t.ccardid).ToHashSet();
        var payable = r.Doc.payments.Where(x => cards.Contains(x.CardId)).Sum(x => x.Amount);
        var uid = r.Id.ToString("N").ToUpperInvariant();
        var time = r.Doc.IssueDate;
        return new ProviderSignatureDto
        {
            ReceiptUID = uid,
            SignatureTime = time,
            GrossAmount = r.Doc.Total,
            NetAmount = r.Doc.ParastLines.Sum(x => x.axia),
            VatAmount = r.Doc.ParastLines.Sum(x => x.fpa),
            PayableAmount = payable == 0 ? r.Doc.Total : payable,
            TerminalId = r.Pos?.TerminalId,
            Signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes($"{uid};{Money(r.Doc.Total)};{time:O};{r.Pos?.TerminalId}")))
        };
    }

    public void SetReceiptPayment(Guid id, CardPaymentInfoDto info)
    {
        var r = Receipts.FirstOrDefault(x => x.Id == id);
        if (r == null || r.Status != ReceiptIssueStatus.WaitingPosPayment)
            return;
        r.PosResult = info;
        r.Status = info?.Success == true ? ReceiptIssueStatus.CompletedPosPayment : ReceiptIssueStatus.Failed;
        if (Orders.FirstOrDefault(o => o.ID == r.Doc.idlogar) is { } l)
            Refresh(l);
    }

    /// <summary>DEPA prints the bill; a receipt type issues a cash receipt for the table's unpaid lines at once.</summary>
    public KReply Receipt(ReceiptModel m, Call c)
    {
        var l = m?.TableOrder?.OrderId is int oid ? Orders.FirstOrDefault(o => o.ID == oid) : OpenCheck(m?.TableOrder?.TableId ?? 0);
        if (l == null || l.timeclose != null)
            return Refuse(404, "$The table has no open order");
        var jobs = new List<PrintJob>();
        switch (m.ReceiptType)
        {
            case EkdoshType.DEPA:
                billPrinted.Add(l.ID);
                jobs.Add(DocumentJob("Bill", "BILL", l, l.TRANS, l.TRANS.Sum(t => t.telaxia)));
                Refresh(l);
                return Ok(jobs, l);
            case EkdoshType.ALPO or EkdoshType.TIMOLOGIO or EkdoshType.AllMixed:
                IssueNow(l, c, jobs);
                return Ok(jobs, l);
            default:
                return Refuse(400, $"${m.ReceiptType} is not issued here");
        }
    }

    /// <summary>A draft bill of the lines asked for (all the check's when none), changing nothing.</summary>
    public KReply DraftPrint(DraftPrintRequest r)
    {
        var l = Orders.FirstOrDefault(o => o.ID == r?.IdLogar);
        if (l == null)
            return Refuse(404, "$No such order");
        var ids = r.ParagItems?.Select(i => i.IdTRANS_TR).ToHashSet();
        var lines = l.TRANS.Where(t => ids == null || ids.Count == 0 || ids.Contains(t.Id)).ToList();
        return Ok([DocumentJob("Bill", "DRAFT", l, lines, lines.Sum(t => t.telaxia))]);
    }

    void IssueNow(LogarModel l, Call c, List<PrintJob> jobs)
    {
        var r = Enqueue(ReceiptFor(l, DefaultSeries()), null, true, c);
        while (r.Status != ReceiptIssueStatus.Completed)
            Advance(r, jobs);
    }

    /// <summary>A cash receipt for every table with unpaid lines.</summary>
    public KReply IssueAllReceipts(Call c)
    {
        var jobs = new List<PrintJob>();
        var open = Orders.Where(o => o.timeclose == null && o.IdTRAP != null && o.TRANS.Any(t => !Paid(t))).ToArray();
        foreach (var l in open)
            IssueNow(l, c, jobs);
        return Ok(jobs, open);
    }

    #endregion

    #region Kiosk

    /// <summary>A kiosk order: its check and slips, and for a card payment an invoice queued for the payment.</summary>
    public ExecuteOrderResponse KioskOrder(ExecuteOrderRequest req, Call c)
    {
        if (req?.OrderItems == null || req.OrderItems.Count == 0)
            return new ExecuteOrderResponse { ReplyCode = 400, Err = "$The order is empty" };
        if (req.OrderItems.FirstOrDefault(i => Product(i.ProductId) == null) is { } unknown)
            return new ExecuteOrderResponse { ReplyCode = 404, Err = $"$Product {unknown.ProductId} not found" };
        if (StockShortage(req.OrderItems.Select(i => (i.ProductId, i.Qnt))) is { } shortage)
            return new ExecuteOrderResponse { ReplyCode = 555, Err = shortage };
        var l = NewCheck(req.TableId, ServiceTypes.Kiosk, (short)req.NumberOfPeople, req.UniqueId.ToString(), req.OrderComments, c);
        // UnitGrossPrice already holds the extras' prices, so the extras ride on the line without a price of their own.
        var lines = req.OrderItems.Select(i => AddLine(l, i.ProductId, i.Descr, i.Qnt, i.UnitGrossPrice ?? Product(i.ProductId).timhm1, null,
            i.DiscountPercent, i.KERASMA, (byte)(i.PIATO ?? 0), 0, i.UniqueID.ToString(), i.DiscountId ?? 0, c)).ToList();
        for (int n = 0; n < lines.Count; n++)
            lines[n].Extras = req.OrderItems[n].Extras;
        var jobs = new List<PrintJob>();
        if (req.PrintOrder)
            PrintOrder(l, lines, req.OrderComments, c, req.SelfPrint, jobs);
        NotifyKitchen(NotificationMethod.Add, l);
        var reply = new ExecuteOrderResponse { ReplyCode = 200, OrderId = l.OrderNo, PrintJobs = jobs.ToArray(), StockRemainingSignature = stockSignature };
        if (req.IssueInvoiceInfo != null)
        {
            var p = ReceiptFor(l, Seed.InvoiceSeries.FirstOrDefault(k => k.Id == req.IssueInvoiceInfo.InvoiceSeriesId) ?? DefaultSeries());
            p.program = ProgramType.Kiosk;
            if (req.IssueInvoiceInfo.Payments?.Length > 0)
                p.payments = req.IssueInvoiceInfo.Payments.ToList();
            var r = Enqueue(p, null, req.SelfPrint, c);
            reply.InvoiceId = (int)p.Id;
            reply.InvoiceQueueIds = [r.Id];
        }
        return reply;
    }

    #endregion

    #region Kitchen and queue

    LogarModel ByOrderNo(int orderNo) => Orders.LastOrDefault(o => o.OrderNo == orderNo);

    public bool PlusItemKitchenReady(KitchenItemAmount[] items)
    {
        var touched = new HashSet<LogarModel>();
        foreach (var i in items ?? [])
            foreach (var l in Orders)
                if (l.TRANS.FirstOrDefault(t => t.Id == i.IdTrans) is { } t)
                {
                    t.kitchenready = i.Amount;
                    touched.Add(l);
                }
        foreach (var l in touched)
            NotifyKitchen(NotificationMethod.Change, l);
        return touched.Count > 0;
    }

    public string SetOrderKitchenReady(int orderNo)
    {
        var l = ByOrderNo(orderNo);
        if (l == null)
            return $"$Order {orderNo} not found";
        foreach (var t in l.TRANS)
            t.kitchenready = t.posot;
        NotifyKitchen(NotificationMethod.Delete, l);
        NotifyQueue(l, "Ready", DateTime.Now);
        return "";
    }

    public string AddOrderToQueueMonitor(int orderNo)
    {
        var l = ByOrderNo(orderNo);
        if (l == null)
            return $"$Order {orderNo} not found";
        NotifyQueue(l, "Preparing", null);
        return "";
    }

    public void CallWaiter(CallWaiterRequest req)
    {
        var l = req == null ? null : ByOrderNo(req.OrderId);
        if (l == null)
            return;
        hub?.Publish(NotifyTypes.CALL_WAITER, JsonSerializer.SerializeToUtf8Bytes(new CallWaiterNotification { TableId = l.IdTRAP ?? 0 }));
    }

    #endregion

    #region Messages

    /// <summary>The messages the caller sent or was sent, oldest first.</summary>
    public ChatMessage[] GetMessages(Call c) =>
        Messages.Where(m => c.User != null && (m.SenderId == c.User.id || m.ReceiverId == c.User.id)).ToArray();

    /// <summary>Keeps a message from the caller and tells the devices a new one came.</summary>
    public ChatMessage SendMessage(ChatMessage m, Call c)
    {
        if (m == null || c.User == null || string.IsNullOrWhiteSpace(m.Text))
            return null;
        m.Id = Messages.Count + 1;
        m.SenderId = c.User.id;
        m.SenderName = c.User.FullName;
        m.TimeAdded = DateTime.Now;
        m.Sent = true;
        Messages.Add(m);
        hub?.Publish(NotifyTypes.MESSAGE, BitConverter.GetBytes(m.ReceiverId));
        return m;
    }

    #endregion

    #region Customers

    public Customer GetCustomer(int id) => Seed.Customers.FirstOrDefault(c => c.id == id);

    public Customer[] FindCustomers(int offset, int limit, string filter)
    {
        bool Has(string s) => s?.Contains(filter, StringComparison.CurrentCultureIgnoreCase) == true;
        return Seed.Customers
            .Where(c => string.IsNullOrWhiteSpace(filter) || Has(c.lastname) || Has(c.firstname) || Has(c.Name) || Has(c.afm) || Has(c.phone1) || Has(c.phone2))
            .OrderBy(c => c.lastname).ThenBy(c => c.firstname)
            .Skip(offset).Take(limit).ToArray();
    }

    /// <summary>Saves a new customer (or one already kept, by id); the answer is its id, or "$" and why not.</summary>
    public string SaveCustomer(Customer c)
    {
        if (c == null || string.IsNullOrWhiteSpace(c.afm))
            return "$The VAT number (afm) is required";
        if (Seed.Customers.Any(x => x.afm == c.afm && x.id != c.id))
            return $"$A customer with VAT number {c.afm} exists";
        var i = Seed.Customers.FindIndex(x => x.id == c.id && c.id > 0);
        if (i >= 0)
            Seed.Customers[i] = c;
        else
        {
            c.id = Seed.Customers.Select(x => x.id).DefaultIfEmpty().Max() + 1;
            Seed.Customers.Add(c);
        }
        return c.id.ToString();
    }

    public Customer SearchVatRegistry(string afm) => Seed.VatRegistry.FirstOrDefault(c => c.afm == afm?.Trim());

    #endregion

    #region Shifts

    CheckInModes CheckInMode => Seed.Setup.TryGetValue(174, out var v) && int.TryParse(v, out var m) ? (CheckInModes)m : CheckInModes.Inactive;

    bool SupervisorOk(string adminPass) =>
        CheckInMode != CheckInModes.WithSupervisor || UserByPassword(adminPass)?.Access.CheckinSupervisor == true;

    CheckIn OpenShift(int userId) => Shifts.LastOrDefault(s => s.IdServit == userId && s.Check_Out == default);

    static DateTime End(CheckIn s) => s.Check_Out == default ? DateTime.MaxValue : s.Check_Out;

    /// <summary>
    /// The user with this password, as the app sees a user: 401 when no user has it, 428 when shifts
    /// are kept (setup 174) and the user has none open.
    /// </summary>
    public object Login(string password)
    {
        var u = UserByPassword(password);
        if (u == null)
            return Results.Json<SERVIT>(null, Json, statusCode: StatusCodes.Status401Unauthorized);
        if (CheckInMode != CheckInModes.Inactive && OpenShift(u.id) == null)
            return Results.Json<SERVIT>(null, Json, statusCode: StatusCodes.Status428PreconditionRequired);
        return new SERVIT { id = u.id, LastName = u.LastName, FirstName = u.FirstName, IdLang = u.IdLang, Access = u.Access };
    }

    public KReply CheckInUser(string userPass, string adminPass, decimal amount, Call c)
    {
        var u = UserByPassword(userPass);
        if (u == null)
            return Refuse(401, "$Wrong password");
        if (!SupervisorOk(adminPass))
            return Refuse(401, "$Wrong supervisor password");
        if (OpenShift(u.id) != null)
            return Refuse(409, $"${u.FullName} is already checked in");
        Shifts.Add(new CheckIn { IdServit = u.id, IdStation_In = c.Station, Check_In = DateTime.Now, Cash_In = amount });
        return Ok();
    }

    /// <summary>Cash the user should hand in: the check-in cash plus the cash taken on the shift's receipts.</summary>
    decimal ExpectedCash(CheckIn s)
    {
        var cash = Seed.PaymentTypes.Where(t => t.tropEisprType == CreditCard.CreditPaymentType.cash).Select(t => t.ccardid).ToHashSet();
        return s.Cash_In + ShiftReceipts(s).SelectMany(r => r.Doc.payments).Where(p => cash.Contains(p.CardId)).Sum(p => p.Amount);
    }

    IEnumerable<QueuedReceipt> ShiftReceipts(CheckIn s) =>
        Receipts.Where(r => r.Status == ReceiptIssueStatus.Completed && r.UserId == s.IdServit && r.Doc.IssueDate >= s.Check_In && r.Doc.IssueDate <= End(s));

    public decimal GetCheckoutCash(string password) =>
        UserByPassword(password) is { } u && OpenShift(u.id) is { } s ? ExpectedCash(s) : 0;

    /// <summary>Closes the user's shift; on the first try a declared amount other than the expected asks (300) first.</summary>
    public KReply CheckOut(string password, decimal amount, string adminPass, bool firstTry)
    {
        var u = UserByPassword(password);
        if (u == null)
            return Refuse(401, "$Wrong password");
        if (!SupervisorOk(adminPass))
            return Refuse(401, "$Wrong supervisor password");
        var s = OpenShift(u.id);
        if (s == null)
            return Refuse(409, $"${u.FullName} is not checked in");
        var expected = ExpectedCash(s);
        if (firstTry && amount != expected)
            return Refuse(300, $"Declared {Money(amount)}, expected {Money(expected)}. Close the shift?");
        s.Cash_Out = amount;
        s.Check_Out = DateTime.Now;
        return Ok([ReportJob("Shift", ShiftText(u, s))]);
    }

    #endregion

    #region Reports and close day

    static string Row(string name, decimal amount) => $"{name,-22}{Money(amount),10}";

    static bool OfTypes(LogarModel l, string[] types)
    {
        if (types == null || types.Length == 0 || types.Contains("1000"))
            return true;
        var t = l.ServiceType switch { ServiceTypes.Kiosk => ServiceTypes.TakeAway, ServiceTypes.Bar => ServiceTypes.Restaurant, var x => x };
        return types.Contains(((int)t).ToString());
    }

    string UserName(int id) => Seed.Users.FirstOrDefault(u => u.id == id)?.FullName ?? $"#{id}";

    string CardName(int id) => Seed.PaymentTypes.FirstOrDefault(p => p.ccardid == id)?.name ?? $"#{id}";

    string ShiftText(SeedUser u, CheckIn s)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"<b>SHIFT {u.FullName}<\\b>");
        sb.AppendLine($"{s.Check_In:dd/MM/yyyy HH:mm} - {(s.Check_Out == default ? DateTime.Now : s.Check_Out):HH:mm}");
        sb.AppendLine(Row("Cash in", s.Cash_In));
        var lines = Orders.SelectMany(o => o.TRANS).Where(t => t.IdServit == u.id && t.time1 >= s.Check_In && t.time1 <= End(s));
        sb.AppendLine(Row("Orders", lines.Sum(t => t.telaxia)));
        foreach (var g in ShiftReceipts(s).SelectMany(r => r.Doc.payments).GroupBy(p => p.CardId))
            sb.AppendLine(Row(CardName(g.Key), g.Sum(p => p.Amount)));
        sb.AppendLine(Row("Expected cash", ExpectedCash(s)));
        if (s.Check_Out != default)
            sb.AppendLine(Row("Cash out", s.Cash_Out));
        return sb.ToString();
    }

    /// <summary>The day's totals: orders, what was paid by each payment type, what is still unpaid.</summary>
    string DayText(string title)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"<b>{title} {DateTime.Now:dd/MM/yyyy HH:mm}<\\b>");
        sb.AppendLine(Row($"Orders ({Orders.Count})", Orders.SelectMany(o => o.TRANS).Sum(t => t.telaxia)));
        foreach (var g in Receipts.Where(r => r.Status == ReceiptIssueStatus.Completed).SelectMany(r => r.Doc.payments).GroupBy(p => p.CardId))
            sb.AppendLine(Row(CardName(g.Key), g.Sum(p => p.Amount)));
        sb.AppendLine(Row("Discounts", Orders.SelectMany(o => o.TRANS).Sum(t => t.ekpt)));
        sb.AppendLine(Row("Unpaid", Orders.SelectMany(o => o.TRANS).Where(t => !Paid(t)).Sum(t => t.telaxia)));
        return sb.ToString();
    }

    /// <summary>The report text as printed lines: the bold markers dropped, each row split into its name and amount.</summary>
    PrintJob ReportJob(string title, string text) =>
        Job("Report", new()
        {
            ["Title"] = title,
            ["Items"] = text.Replace("<b>", "").Replace("<\\b>", "").Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => System.Text.RegularExpressions.Regex.Match(x.TrimEnd('\r'), @"^(.*?)(?:\s{2,}(-?\d+\.\d\d))?$"))
                .Select(m => new Dictionary<string, object> { ["Line"] = m.Groups[1].Value, ["Amount"] = m.Groups[2].Value }).ToList()
        });

    void PrintToDepartment(int department, PrintJob job, Call c)
    {
        if (Seed.PrintDepartments.FirstOrDefault(d => d.ID == department) is { } dep)
            Queue(dep.Device ?? c.Device, job);
    }

    /// <summary>
    /// A report computed from the day's orders and receipts, as Base64 UTF-8 text (or "$" and why
    /// not); also printed on the department's printer unless the department is -1.
    /// </summary>
    public ProgramLibResponseModel GetReport(SelectedPrint report, bool byCheckin, int department, string[] types, JsonElement[] extra, Call c)
    {
        var orders = Orders.Where(o => OfTypes(o, types)).ToList();
        var lines = orders.SelectMany(o => o.TRANS).ToList();
        var receipts = Receipts.Where(r => r.Status == ReceiptIssueStatus.Completed && (Orders.FirstOrDefault(o => o.ID == r.Doc.idlogar) is not { } l || OfTypes(l, types))).ToList();
        var sb = new StringBuilder();
        sb.AppendLine($"<b>{report} {DateTime.Now:dd/MM/yyyy HH:mm}<\\b>");
        switch (report)
        {
            case SelectedPrint.CashPERServit:
                foreach (var g in receipts.GroupBy(r => r.UserId))
                {
                    sb.AppendLine(UserName(g.Key));
                    foreach (var p in g.SelectMany(r => r.Doc.payments).GroupBy(p => p.CardId))
                        sb.AppendLine(Row("  " + CardName(p.Key), p.Sum(x => x.Amount)));
                }
                break;
            case SelectedPrint.PARAGGELIES_PER_SERVIT:
                foreach (var g in lines.GroupBy(t => t.IdServit))
                    sb.AppendLine(Row(UserName(g.Key), g.Sum(t => t.telaxia)));
                break;
            case SelectedPrint.ParaggeliesAnaOmada:
                foreach (var g in lines.GroupBy(t => Product(t.idAPOTH)?.idomades ?? 0))
                    sb.AppendLine(Row($"{Seed.Categories.FirstOrDefault(x => x.Id == g.Key)?.perig} x{g.Sum(t => t.posot):0.###}", g.Sum(t => t.telaxia)));
                break;
            case SelectedPrint.EkptAnaServit:
                foreach (var g in lines.Where(t => t.ekpt != 0).GroupBy(t => t.IdServit))
                    sb.AppendLine(Row(UserName(g.Key), g.Sum(t => t.ekpt)));
                break;
            case SelectedPrint.OrdersPerModule:
                foreach (var g in receipts.GroupBy(r => r.Doc.program))
                    sb.AppendLine(Row(g.Key.ToString(), g.Sum(r => r.Doc.Total)));
                break;
            case SelectedPrint.AneksoflitaTrapezia:
                foreach (var o in orders.Where(o => o.timeclose == null && o.TRANS.Any(t => !Paid(t))))
                    sb.AppendLine(Row(TableCaption(o), o.TRANS.Where(t => !Paid(t)).Sum(t => t.telaxia)));
                break;
            case SelectedPrint.VardiaServit:
                var password = extra?.FirstOrDefault().ValueKind == JsonValueKind.String ? extra[0].GetString() : null;
                var u = password != null ? UserByPassword(password) : c.User;
                var s = u == null ? null : Shifts.LastOrDefault(x => x.IdServit == u.id);
                if (s == null)
                    return new ProgramLibResponseModel { reply = "$No shift found" };
                sb.Clear().Append(ShiftText(u, s));
                break;
            case SelectedPrint.X_Hmeras:
                sb.Clear().Append(DayText("X"));
                break;
            default:
                return new ProgramLibResponseModel { reply = $"${report} is not kept here" };
        }
        var text = sb.ToString();
        if (department != -1)
            PrintToDepartment(department, ReportJob(report.ToString(), text), c);
        return new ProgramLibResponseModel { reply = Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) };
    }

    public string ExecuteExtraCommand(string command, string[] args, Call c)
    {
        if (command != "printxday")
            return $"$Unknown command {command}";
        var text = DayText("X");
        if (args?.Length > 0 && int.TryParse(args[0], out var dep) && dep != -1)
            PrintToDepartment(dep, ReportJob("X", text), c);
        return text;
    }

    /// <summary>
    /// Starts closing the day: GetCommandState(requestId) answers not ready until it is done. Open
    /// tables stop it unless the user may close the day with them; the Z report is its print job.
    /// </summary>
    public void StartCloseDay(int requestId, Call c)
    {
        commands[requestId] = new ReplyMessage { Ready = false };
        _ = Task.Delay(500).ContinueWith(_ =>
        {
            lock (this)
                commands[requestId] = new ReplyMessage { Ready = true, Jobs = CloseDay(c) };
        });
    }

    KReply CloseDay(Call c)
    {
        if (c.User?.Access.CloseDay != true)
            return Refuse(403, "$No permission to close the day");
        var open = Orders.Where(o => o.timeclose == null).ToList();
        if (open.Count > 0 && !c.User.Access.CloseDayWithOPEN_TRAPS)
            return Refuse(409, $"${open.Count} tables are open");
        var z = ReportJob("Z", DayText("Z"));
        Orders.RemoveAll(o => o.timeclose != null);
        Receipts.RemoveAll(r => r.Status >= ReceiptIssueStatus.Completed);
        Shifts.RemoveAll(s => s.Check_Out != default);
        appliedOrders.Clear();
        lastOrderNo = 0;
        return Ok([z]);
    }

    public ReplyMessage GetCommandState(int requestId) => commands.TryGetValue(requestId, out var m) ? m : null;

    #endregion
}

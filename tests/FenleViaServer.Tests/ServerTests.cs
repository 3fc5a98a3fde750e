/*
 * Integration tests that drive a live FenleVia server host through its client proxy, notification
 * client and discovery client, each test checking both the call's reply and the state the server
 * keeps afterwards. Start and Proxy give every test a fresh server and a client bound to a user,
 * device and station, while Items and Extra build the order lines and order options most calls
 * need. TakeAwayAndItsDocument chains a take-away order, a read-back of its stored lines and a
 * receipt document built from them, so receipt tests start from lines the server already holds.
 * WaitFor and WaitStatus poll, because table frames, receipt queues and day closing finish after
 * the call that starts them has returned.
 */
using System.Collections.Concurrent;
using System.Text;
using FenteTia.Discovery;
using FenteTia.Models;
using FenteTia.Notifications;
using FenteTia.Proxy;

namespace FenleViaServer.Tests;

// Each test starts its own server on free loopback ports and talks to it through the project's
// FenleViaProxy, FenleViaNotifications and FenleViasDiscovery. Seed: seed.json beside the server.
public class ServerTests
{
    /// <summary>
    /// Port 0 for HTTP, notifications and discovery lets the system pick free ports, so several
    /// servers can run side by side; tests read the chosen ports back from the host (BaseUrl,
    /// Hub.Port, DiscoveryPort).
    /// </summary>
    static Task<FenleViaServerHost> Start() => FenleViaServerHost.StartAsync("--HttpPort=0", "--NotifyPort=0", "--DiscoveryPort=0");

    /// <summary>
    /// The user id goes over as a string, with a device name and a 10-second timeout; station 1 is
    /// set on the inner api object, which tests also use directly for raw posts and for the last
    /// HTTP error code.
    /// </summary>
    static FenleViaProxy Proxy(FenleViaServerHost server, int userId = 1, string device = "tablet-1")
    {
        var proxy = new FenleViaProxy(server.BaseUrl, device, "LanvaVel", TimeSpan.FromSeconds(10)) { IdUser = userId.ToString() };
        proxy.api.StationId = "1";
        return proxy;
    }

    /// <summary>
    /// Each tuple becomes one order line with product id, quantity and unit price, plus a fresh
    /// guid, so lines from separate calls never share a guid.
    /// </summary>
    static List<ParagItemModel> Items(params (int id, decimal qty, decimal price)[] lines) =>
        lines.Select(l => new ParagItemModel { idAPOTH = l.id, sngPOSOT = l.qty, TIMHM = l.price, guid = Guid.NewGuid().ToString() }).ToList();

    /// <summary>
    /// Every call gets a new OrderGuid; a test that wants to resend the same order keeps and reuses
    /// one instance.
    /// </summary>
    static ParagExtraField Extra() => new() { lAskForYpoloipo = true, lPrint = true, SelfPrint = true, OrderGuid = Guid.NewGuid().ToString() };

    /// <summary>
    /// Polls up to 100 times, 50 ms apart (about 5 seconds), then asserts the condition, so a
    /// timeout fails the test rather than returning quietly.
    /// </summary>
    static async Task WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++)
            await Task.Delay(50);
        Assert.True(done());
    }

    /// <summary>
    /// Sleeps 200 ms before each read, at most 50 reads (about 10 seconds); the loop always runs at
    /// least once, and the last status read is returned without asserting, leaving the comparison
    /// to the caller.
    /// </summary>
    static async Task<ReceiptIssueStatus?> WaitStatus(FenleViaProxy proxy, Guid id, ReceiptIssueStatus wanted)
    {
        ReceiptIssueStatus? status = null;
        for (int i = 0; i < 50 && status != wanted; i++)
        {
            await Task.Delay(200);
            status = await proxy.GetReceiptStatus(id);
        }
        return status;
    }

    /// <summary>A take-away order and the receipt document for its lines, paid with one payment type.</summary>
    static async Task<(int logarId, Parastatiko doc)> TakeAwayAndItsDocument(FenleViaProxy proxy, int cardId)
    {
        // Product 2, quantity 2 at 3.00 makes a 6.00 order; the server returns the new order id as
        // text in Err, which is parsed here.
        var reply = await proxy.FastRetailAsync(true, Items((2, 2, 3m)).ToArray(), [], Extra());
        var logarId = int.Parse(reply.Err);
        var lines = await proxy.GetKATAST_TRAPAsync(logarId, ProgramType.FastRetail);
        // Each document line takes the stored line id, with axia as the net value (telaxia minus
        // fpa); the single payment is the sum of telaxia, 6.00 here, the amount the remote POS
        // test later expects to be charged.
        return (logarId, new Parastatiko
        {
            customer = await proxy.GetCustomerByIdAsync(1),
            idKK = 1,
            idlogar = logarId,
            program = ProgramType.FastRetail,
            ParastLines = lines.Select(l => new ParastLine { IdTransTr = l.Id, idAPOTH = l.idAPOTH, perig = l.perig, VatId = 0, sxolia = "", posot = l.posot, axia = l.telaxia - l.fpa, fpa = l.fpa }).ToList(),
            payments = [new Payment { CardId = cardId, Amount = lines.Sum(l => l.telaxia) }]
        });
    }

    [Fact]
    public async Task OrderSentToATableOpensItAndASubscriberGetsItsState()
    {
        await using var server = await Start();
        using var proxy = Proxy(server);
        var frames = new BlockingCollection<byte[]>();
        var notifications = new FenleViaNotifications { Port = server.Hub.Port };
        notifications.FenleViaNotificationReceived += (_, e) => { if (e.NotificationType == NotifyTypes.TablesUpdates) frames.Add(e.NotificationBuffer); };
        Assert.True(await notifications.Start("127.0.0.1", 1, "", [NotifyTypes.TablesUpdates]));
        // Waiting until the hub counts one client makes sure the subscription exists before the
        // order is sent, so the table frame cannot be missed.
        await WaitFor(() => server.Hub.ClientCount == 1);

        // Table 3 gets product 1 (2 × 2.50) and product 20 (1 × 3.50).
        var reply = await proxy.DoParag2Async(3, Items((1, 2, 2.5m), (20, 1, 3.5m)), Extra());

        Assert.True(reply.IsReplyOK, reply.Err);
        Assert.Equal((byte)enumFREE.Green, reply.TablesStatus.Single(t => t.TID == 3).State);
        Assert.Equal(2, reply.PrintJobs.Length); // one slip for the bar, one for the kitchen, printed by the sender
        Assert.True(frames.TryTake(out var frame, 5000));
        // The table frame must be 11 bytes, with the Int32 read at offset 6 giving table 3 and
        // byte 10 its state, Green.
        Assert.Equal((11, 3, (byte)enumFREE.Green), (frame.Length, BitConverter.ToInt32(frame, 6), frame[10]));
        notifications.Shutdown();
    }

    [Fact]
    public async Task ShortStockIsRefusedUntilTheSenderAcceptsIt()
    {
        await using var server = await Start();
        using var proxy = Proxy(server);
        var extra = Extra();

        var reply = await proxy.DoParag2Async(4, Items((21, 3, 9m)), extra); // 2 left

        // The refusal is code 555 with Err "$555,21,2", the product and its remaining quantity,
        // and table 4 shows no unpaid total, so nothing of the refused order was stored.
        Assert.Equal((555, "$555,21,2"), (reply.ReplyCode, reply.Err));
        Assert.Equal(0m, (await proxy.GetCumulativeSalesPerTable(1, 0, "", "")).Single(t => t.TableId == 4).UnpaidTotal);
        // Clearing lAskForYpoloipo on the same Extra, same OrderGuid included, lets the identical
        // order through despite the short stock.
        extra.lAskForYpoloipo = false;
        Assert.True((await proxy.DoParag2Async(4, Items((21, 3, 9m)), extra)).IsReplyOK);
        var marks = await proxy.GetITEMS_APOTHEMA();
        // The stock marks come as 3-byte records, an Int16 product id followed by one byte; after
        // the accepted order product 21 must appear with byte value 20.
        var records = Enumerable.Range(0, marks.Length / 3).Select(i => (BitConverter.ToInt16(marks, i * 3), marks[i * 3 + 2]));
        Assert.Contains(((short)21, (byte)20), records);
    }

    [Fact]
    public async Task ReceiptIssuedForAnOrderIsQueuedThenCompleted()
    {
        await using var server = await Start();
        using var proxy = Proxy(server);
        var (logarId, doc) = await TakeAwayAndItsDocument(proxy, cardId: 1);

        var issued = await proxy.IssueReceiptAsync(new IssueReceiptRequest { Parastatiko = doc, SelfPrint = true });

        Assert.True(issued.IsReplyOK, issued.Err);
        // Issuing only queues the receipt; its queue id is polled until Finished, after which
        // every line of the order must be marked as having a receipt.
        Assert.Equal(ReceiptIssueStatus.Queued, issued.Status);
        Assert.Equal(ReceiptIssueStatus.Finished, await WaitStatus(proxy, issued.QueuedIds[0], ReceiptIssueStatus.Finished));
        Assert.All(await proxy.GetKATAST_TRAPAsync(logarId, ProgramType.FastRetail), l => Assert.True(l.HasReceipt));
        // With SelfPrint set, the finished receipt is expected as the single pending print job, of
        // type Receipt.
        Assert.Equal("Receipt", (await proxy.GetPendingPrintsAsync()).PrintJobs.Single().Type);
    }

    [Fact]
    public async Task CardReceiptWaitsForTheRemotePosPayment()
    {
        await using var server = await Start();
        using var proxy = Proxy(server);
        var (logarId, doc) = await TakeAwayAndItsDocument(proxy, cardId: 2);
        var pos = new RemotePosPaymentInfoDto { TerminalId = "T1", NspName = RemotePosNsp.Viva };

        // Card 2 with remote POS info (terminal T1) leaves the receipt Pending until a payment
        // result is posted for its queue id.
        var failed = await proxy.IssueReceiptAsync(new IssueReceiptRequest { Parastatiko = doc, SelfPosPayment = pos });
        Assert.Equal(ReceiptIssueStatus.Pending, await WaitStatus(proxy, failed.QueuedIds[0], ReceiptIssueStatus.Pending));
        await proxy.SetReceiptPaymentAsync(failed.QueuedIds[0], new CardPaymentInfoDto { Success = false, Error = "declined" });
        // A declined result is read once without polling and must already be Failed, with all
        // lines still lacking a receipt.
        Assert.Equal(ReceiptIssueStatus.Failed, await proxy.GetReceiptStatus(failed.QueuedIds[0]));
        Assert.All(await proxy.GetKATAST_TRAPAsync(logarId, ProgramType.FastRetail), l => Assert.False(l.HasReceipt));

        // The same document is issued again under a new queue id; before success is posted, its
        // payment status must show 6.00, terminal T1 and a non-empty signature.
        var paid = await proxy.IssueReceiptAsync(new IssueReceiptRequest { Parastatiko = doc, SelfPosPayment = pos });
        Assert.Equal(ReceiptIssueStatus.Pending, await WaitStatus(proxy, paid.QueuedIds[0], ReceiptIssueStatus.Pending));
        var signature = await proxy.GetReceiptPaymentStatusAsync(paid.QueuedIds[0]);
        Assert.Equal((6m, "T1"), (signature.PayableAmount, signature.TerminalId));
        Assert.False(string.IsNullOrEmpty(signature.Signature));
        await proxy.SetReceiptPaymentAsync(paid.QueuedIds[0], new CardPaymentInfoDto { Success = true });
        Assert.Equal(ReceiptIssueStatus.Finished, await WaitStatus(proxy, paid.QueuedIds[0], ReceiptIssueStatus.Finished));
    }

    [Fact]
    public async Task SentLinesAreChangedAndDeleted()
    {
        await using var server = await Start();
        using var proxy = Proxy(server);
        // FastRetailAsync with false as its first argument still returns the new order id in Err.
        var logarId = int.Parse((await proxy.FastRetailAsync(false, Items((1, 1, 2.5m), (3, 1, 3.5m)).ToArray(), [], Extra())).Err);
        var lines = await proxy.GetKATAST_TRAPAsync(logarId, ProgramType.FastRetail);

        // The first line goes to quantity 3 with extra 2 at 0.30 each, and the second is deleted;
        // the change is sent as PARAGELIA, although the lines are read back under FastRetail.
        var reply = await proxy.ChangeItemAsync(
        [
            new ParagItemModel { IdTRANS_TR = lines[0].Id, idAPOTH = 1, sngPOSOT = 3, TIMHM = 2.5m, Extras = [new ExtraModel { Id = 2, Descr = "Γάλα", Qnt = 1, UPrice = 0.3m, Modif = "" }] },
            new ParagItemModel { IdTRANS_TR = lines[1].Id, idAPOTH = 3, Deleted = true }
        ], ProgramType.PARAGELIA);

        Assert.True(reply.IsReplyOK, reply.Err);
        var changed = (await proxy.GetKATAST_TRAPAsync(logarId, ProgramType.FastRetail)).Single();
        // 3 × (2.50 + 0.30) = 8.40, and the delete must leave only one line.
        Assert.Equal((3m, 8.40m, "Γάλα"), (changed.posot, changed.telaxia, changed.ExtrasInlineString));
    }

    [Fact]
    public async Task KioskCardOrderQueuesItsInvoiceUntilPaid()
    {
        await using var server = await Start();
        using var proxy = Proxy(server, device: "kiosk-1");
        // No table: product 20, 2 × 4.00 = 8.00, paid with card 2 under the PrintAndSend plan.
        var order = new ExecuteOrderRequest
        {
            TableId = null,
            UniqueId = Guid.NewGuid(),
            ProgramType = ProgramType.Kiosk,
            OrderItems = [new ExecuteOrderRequestItem { ProductId = 20, Qnt = 2, Extras = [], UniqueID = Guid.NewGuid(), UnitGrossPrice = 4m }],
            IssueInvoiceInfo = new ExecuteOrderRequestInvoice { InvoiceIssuePlan = ExecuteOrderRequestInvoicePlan.PrintAndSend, Payments = [new Payment { CardId = 2, Amount = 8m }] }
        };

        var reply = await proxy.api.PostData<ExecuteOrderRequest, ExecuteOrderResponse>(order, false, "kiosk/order");

        Assert.True(reply.IsReplyOK, reply.Err);
        // The invoice queue entry must reach ReceiptStatusPaid; the test then reads order 1 of the
        // Kiosk program, expecting the fresh server to have given this order that id, with its
        // 8.00 total.
        Assert.Equal(ReceiptIssueStatus.ReceiptStatusPaid, await WaitStatus(proxy, reply.InvoiceQueueIds.Single(), ReceiptIssueStatus.ReceiptStatusPaid));
        Assert.Equal(8m, (await proxy.GetKATAST_TRAPAsync(1, ProgramType.Kiosk)).Single().telaxia);
    }

    [Fact]
    public async Task ReadyOrderReachesTheQueueMonitorAndTheWaiterIsCalled()
    {
        await using var server = await Start();
        using var proxy = Proxy(server);
        var frames = new BlockingCollection<byte[]>();
        var called = new BlockingCollection<int>();
        var notifications = new FenleViaNotifications { Port = server.Hub.Port };
        notifications.FenleViaNotificationReceived += (_, e) => { if (e.NotificationType == NotifyTypes.QUEUED_ORDER_STATUS_CHANGE_RESPONSE) frames.Add(e.NotificationBuffer); };
        notifications.OnCallWaiter += n => called.Add(n.TableId);
        Assert.True(await notifications.Start("127.0.0.1", 1, "", [NotifyTypes.QUEUED_ORDER_STATUS_CHANGE_RESPONSE, NotifyTypes.CALL_WAITER]));
        await WaitFor(() => server.Hub.ClientCount == 1);
        await proxy.DoParag2Async(6, Items((3, 1, 3.5m)), Extra()); // order no 1

        // An unknown order (99) answers with a "$"-prefixed text, while the existing order 1
        // answers with an empty string.
        Assert.StartsWith("$", await proxy.SetOrderKitchenReadyAsync(99));
        Assert.Equal("", await proxy.SetOrderKitchenReadyAsync(1));
        // Calling the waiter for order 1 must raise OnCallWaiter with table 6, the table that
        // order was sent to.
        await proxy.CallWaiterAsync(new CallWaiterRequest { OrderId = 1, WaiterId = 2 });

        Assert.True(frames.TryTake(out var frame, 5000));
        // The status frame is decoded as JSON and must carry OrderNo "1" with Completed set.
        var ready = new NotificationData(frame).ReadAsJsonPrefixed<FenteTia.Notifications.Models.CustomerQueueNotification>();
        Assert.Equal(("1", true), (ready.OrderNo, ready.Completed.HasValue));
        Assert.True(called.TryTake(out var table, 5000));
        Assert.Equal(6, table);
        notifications.Shutdown();
    }

    [Fact]
    public async Task KitchenListIsRefusedForWantOfALicence()
    {
        await using var server = await Start();
        using var proxy = Proxy(server);

        // The kitchen list call yields null and the api records HTTP 429, yet the kitchen sections
        // are still served, two of them.
        Assert.Null(await proxy.GetKitchenListAsync(null, [1, 2], true, 100));
        Assert.Equal(429, proxy.api.LastRequestErrorCode);
        Assert.Equal(2, (await proxy.GetKitchenTmhmataAsync()).Length);
    }

    [Fact]
    public async Task UpdateFileIsServedInChunks()
    {
        // The seed is copied into a temp folder so the update file can sit beside it, and --Seed
        // points the server at that copy.
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "seed.json"), Path.Combine(folder, "seed.json"));
        var file = new byte[250_000];
        Random.Shared.NextBytes(file);
        File.WriteAllBytes(Path.Combine(folder, "LanvaVelX.apk"), file);
        await using var server = await FenleViaServerHost.StartAsync("--HttpPort=0", "--NotifyPort=0", "--DiscoveryPort=0", $"--Seed={folder}/seed.json");
        using var proxy = Proxy(server);

        var size = await proxy.GetLastMobileXAndroidUpdateSizeAsync();
        var got = new List<byte>();
        // Each chunk is asked for from offset got.Count, up to 100,000 bytes: 250,000 bytes take
        // three calls of 100,000, 100,000 and 50,000.
        while (got.Count < size)
            got.AddRange(await proxy.GetLastMobileXAndroidUpdateAsync(got.Count, 100000));

        Assert.Equal(file, got.ToArray());
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task CustomersSavedAreFound()
    {
        await using var server = await Start();
        using var proxy = Proxy(server);

        // A customer with no VAT number is refused with a "$"-prefixed answer, while a customer
        // fetched by VAT number through the online search is saved and its id returned as text.
        Assert.StartsWith("$", await proxy.SaveNewPelatAsync(new Customer { lastname = "Χωρίς ΑΦΜ" }));
        var registered = await proxy.SearchCustomerOnLineAsync("094019245");
        var id = await proxy.SaveNewPelatAsync(registered);
        Assert.StartsWith("$", await proxy.SaveNewPelatAsync(registered)); // the same VAT number again

        // The search text must match only the saved customer, and reading it back by the returned
        // id must give the same VAT number.
        var found = await proxy.GetAllPelatsAsync(0, 100, "δοκιμ");
        Assert.Equal(int.Parse(id), found.Single().id);
        Assert.Equal("094019245", (await proxy.GetCustomerByIdAsync(int.Parse(id))).afm);
    }

    [Fact]
    public async Task ReportReflectsTheOrdersSent()
    {
        await using var server = await Start();
        using var anna = Proxy(server, userId: 1);
        using var nikos = Proxy(server, userId: 2, device: "tablet-2");
        // User 1 sends 2 × 2.50 = 5.00 to table 1 and user 2, from another device, 9.00 to table
        // 2.
        Assert.True((await anna.DoParag2Async(1, Items((1, 2, 2.5m)), Extra())).IsReplyOK);
        Assert.True((await nikos.DoParag2Async(2, Items((21, 1, 9m)), Extra())).IsReplyOK);

        var report = await anna.GetReportAsync(SelectedPrint.PARAGELIES_ANA_WAITER, false, true, -1, ["1000"]);
        // The report comes as Base64 of UTF-8 text; each waiter's total is matched by regex, and
        // the printxday command must show 14.00 unpaid, the sum of both orders.
        var text = Encoding.UTF8.GetString(Convert.FromBase64String(report.reply.ToString()));

        Assert.Matches(@"Waiter Anna\s+5\.00", text);
        Assert.Matches(@"Waiter Nikos\s+9\.00", text);
        Assert.Matches(@"Unpaid\s+14\.00", await anna.ExecuteExtraCommandAsync("printxday", "-1"));
    }

    [Fact]
    public async Task ShiftClosesWithTheExpectedCashOrAfterConfirming()
    {
        await using var server = await Start();
        using var proxy = Proxy(server);
        // Setup 174 is 1 (WithSupervisor): the cashier (3333) confirms.
        Assert.False((await proxy.CheckinUserAsync(-1, "1111", "2222", 50m)).IsReplyOK);
        // PIN 2222 as the confirmer is refused and 3333 accepted, with 50.00 as opening cash.
        Assert.True((await proxy.CheckinUserAsync(-1, "1111", "3333", 50m)).IsReplyOK);
        var (_, doc) = await TakeAwayAndItsDocument(proxy, cardId: 1);
        // WaitReceiptToComplete makes the call wait for the receipt, so the 6.00 payment is
        // counted before the expected cash is read.
        await proxy.IssueReceiptAsync(new IssueReceiptRequest { Parastatiko = doc, WaitReceiptToComplete = true });

        // 56.00 = 50.00 opening cash + the 6.00 paid with card 1.
        Assert.Equal(56m, await proxy.GetUserCheckoutCash2Async("1111"));
        // Declaring 40.00 against the expected 56.00 gives code 300 when the last argument is
        // true; with false the same checkout is accepted.
        Assert.Equal(300, (await proxy.CheckOutAsync("1111", 40m, "3333", true)).ReplyCode);
        Assert.True((await proxy.CheckOutAsync("1111", 40m, "3333", false)).IsReplyOK);
    }

    [Fact]
    public async Task CloseDayBecomesReadyWithItsZReport()
    {
        await using var server = await Start();
        using var waiter = Proxy(server, userId: 1);
        using var manager = Proxy(server, userId: 9);

        // User 1 asks under command id 7 and user 9 under command id 8; right after the call,
        // command 8 is not yet ready.
        await waiter.CloseDayAsync(DateTime.Now, 7);
        await manager.CloseDayAsync(DateTime.Now, 8);
        Assert.False((await manager.GetCommandStateAsync(8)).Ready);

        // Each poll blocks on .Result, since WaitFor takes a synchronous condition.
        await WaitFor(() => manager.GetCommandStateAsync(8).Result.Ready);
        Assert.False((await waiter.GetCommandStateAsync(7)).Jobs.IsReplyOK); // no right to close the day
        Assert.Equal("Report", (await manager.GetCommandStateAsync(8)).Jobs.PrintJobs.Single().Type);
    }

    [Fact]
    public async Task DiscoveryFindsTheServerOnLoopback()
    {
        await using var server = await Start();
        // SearchAddress and SearchPort are static, so these settings hold for every discovery
        // search in the process.
        FenleViasDiscovery.SearchAddress = "127.0.0.1";
        FenleViasDiscovery.SearchPort = server.DiscoveryPort;

        // With a one-second timeout, the search must find exactly one server, named FENLEVIA at
        // 127.0.0.1.
        var found = await new FenleViasDiscovery { Timeout = 1000 }.SearchServers();

        Assert.Equal(("FENLEVIA", "127.0.0.1"), (found.Single().Name, found.Single().Ip));
    }
}

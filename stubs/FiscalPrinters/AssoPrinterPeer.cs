// Stand-in for an ASSO fiscal printer's network interface, as PrisaRix.Hardware.Fiscal.ASSOFiscalPrinter
// uses it: an HTTP server under /cgi/ with Digest authentication (user "service", the password given
// here), JSON tables (state, tbl/Tax, tbl/Dep, tbl/Hdr), reports (proc/printreport?10 = X, ?0 = Z),
// receipts (POST chk, {"F":[{"S":..},{"D":..},{"P":..},{"C":..}]}; paper end answers
// {"Err":{"e":"x25"}}), the UPnP description cgi/device.xml without authentication, and an SSDP
// responder that answers M-SEARCH with that description's location. Bound to 127.0.0.1 only.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace FiscalPrinters;

/// <summary>
/// Serves the printer's HTTP endpoints on loopback and answers SSDP searches on a UDP socket; the
/// constructor starts both, and DisposeAsync cancels the SSDP loop before stopping the web app.
/// Every request under /cgi/ must pass Digest checking against a nonce handed out in an earlier 401
/// answer; accepted requests are logged to Received and dispatched on method and path. Reports
/// raise XReports or ZReports. A receipt is stored only if each sale names a known department (else
/// x0B) and payments cover the total after adjustments (else x34). With PaperEnd set, reports and
/// receipts fail with x25.
/// </summary>
public class AssoPrinterPeer : IAsyncDisposable
{
    private const string Realm = "ASSO";
    private readonly string password;
    private readonly WebApplication app;
    private readonly UdpClient ssdp;
    private readonly CancellationTokenSource cts = new();
    private readonly HashSet<string> nonces = new();
    private readonly List<string> received = new();

    public int HttpPort { get; }
    public int SsdpPort { get; }
    public bool PaperEnd { get; set; }
    public string Serial { get; set; } = "ASSO0000001";
    public string FriendlyName { get; set; } = "ASSO stand-in";
    public IReadOnlyList<string> Received { get { lock (received) return received.ToList(); } }
    public List<JsonNode> Receipts { get; } = new();
    public int XReports { get; private set; }
    public int ZReports { get; private set; }
    public List<(int id, decimal Prc)> Taxes { get; } = new() { (1, 24m), (2, 13m), (3, 6m), (4, 17m), (5, 0m) };
    public List<(int id, string Name, int Tax, decimal Price, decimal MaxPrice)> Departments { get; } = new()
    {
        (1, "ΦΑΓΗΤΟ", 2, 0m, 500m),
        (2, "ΠΟΤΑ", 1, 0m, 500m),
    };
    public List<string> Headers { get; } = new() { "ΚΑΤΑΣΤΗΜΑ", "ΑΦΜ 000000000" };

    public AssoPrinterPeer(string password, int httpPort = 80, int ssdpPort = 1900)
    {
        this.password = password;
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, httpPort));
        app = builder.Build();
        app.MapGet("/cgi/device.xml", () => Results.Content(
            $"<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device><friendlyName>{FriendlyName}</friendlyName><serialNumber>{Serial}</serialNumber></device></root>",
            "text/xml"));
        app.Map("/cgi/{**path}", Handle);
        app.StartAsync().GetAwaiter().GetResult();
        HttpPort = httpPort;

        ssdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, ssdpPort));
        SsdpPort = ((IPEndPoint)ssdp.Client.LocalEndPoint).Port;
        _ = AnswerSsdpAsync();
    }

    private async Task AnswerSsdpAsync()
    {
        try
        {
            while (!cts.IsCancellationRequested)
            {
                var msg = await ssdp.ReceiveAsync(cts.Token);
                var text = Encoding.ASCII.GetString(msg.Buffer);
                if (!text.StartsWith("M-SEARCH") || !text.Contains("ssdp:discover")) continue;
                string host = HttpPort == 80 ? "127.0.0.1" : "127.0.0.1:" + HttpPort;
                var answer = "HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\nST: upnp:rootdevice\r\n" +
                             $"USN: uuid:{Serial}::upnp:rootdevice\r\nLOCATION: http://{host}/cgi/device.xml\r\n\r\n";
                await ssdp.SendAsync(Encoding.ASCII.GetBytes(answer), msg.RemoteEndPoint, cts.Token);
            }
        }
        catch (Exception) { }
    }

    private static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));

    /// <summary>RFC 2617 Digest: the response must be MD5(HA1:nonce[:nc:cnonce:qop]:HA2) for a nonce issued here.</summary>
    private bool Authorized(HttpRequest request)
    {
        string header = request.Headers.Authorization;
        if (header == null || !header.StartsWith("Digest ")) return false;
        var p = new Dictionary<string, string>();
        foreach (var part in System.Text.RegularExpressions.Regex.Matches(header[7..], "(\\w+)=(\"[^\"]*\"|[^,]*)").Cast<System.Text.RegularExpressions.Match>())
            p[part.Groups[1].Value] = part.Groups[2].Value.Trim('"');
        lock (nonces) if (!p.TryGetValue("nonce", out var n) || !nonces.Contains(n)) return false;
        if (p.GetValueOrDefault("username") != "service" || p.GetValueOrDefault("realm") != Realm) return false;
        string ha1 = Md5($"service:{Realm}:{password}");
        string ha2 = Md5($"{request.Method}:{p.GetValueOrDefault("uri")}");
        string expected = p.ContainsKey("qop")
            ? Md5($"{ha1}:{p["nonce"]}:{p.GetValueOrDefault("nc")}:{p.GetValueOrDefault("cnonce")}:{p["qop"]}:{ha2}")
            : Md5($"{ha1}:{p["nonce"]}:{ha2}");
        return expected == p.GetValueOrDefault("response");
    }

    private async Task<IResult> Handle(HttpContext context, string path)
    {
        var request = context.Request;
        if (!Authorized(request))
        {
            var nonce = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            lock (nonces) nonces.Add(nonce);
            context.Response.Headers.WWWAuthenticate = $"Digest realm=\"{Realm}\", qop=\"auth\", nonce=\"{nonce}\", algorithm=MD5";
            return Results.StatusCode(401);
        }
        string body = await new StreamReader(request.Body).ReadToEndAsync();
        lock (received) received.Add($"{request.Method} {path}{request.QueryString} {body}".TrimEnd());

        switch (request.Method, path)
        {
            case ("GET", "state"):
                return Results.Json(new { Time = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Model = "ASSO-SI", Name = FriendlyName, Serial, ChkId = Receipts.Count, JrnTime = 0, CurrZ = ZReports + 1, IsWrk = 1, FskMode = 1, CurrDI = 0, Err = Array.Empty<object>() });
            case ("GET", "tbl/Tax"):
                return Results.Json(Taxes.Select(x => new { x.id, x.Prc }));
            case ("GET", "tbl/Dep"):
                return Results.Json(Departments.Select(x => new { x.id, x.Name, x.Tax, x.Price, x.MaxPrice }));
            case ("GET", "tbl/Hdr"):
                return Results.Json(Headers.Select((x, i) => new { id = i + 1, Param = 0, Line = x }));
            case ("GET", "proc/printreport"):
                if (PaperEnd) return Error("x25");
                if (request.QueryString.Value == "?10") XReports++;
                else if (request.QueryString.Value == "?0") ZReports++;
                else return Error("x01");
                return Results.Content("{}", "application/json");
            case ("POST", "chk"):
                return Receipt(JsonNode.Parse(body));
        }
        return Results.NotFound();
    }

    private static IResult Error(string code) => Results.Content("{\"Err\":{\"e\":\"" + code + "\"}}", "application/json");

    /// <summary>Adds up sales (S), adjustments (D: sum or prc, on the last sale or with all=1 on the total) and payments (P).</summary>
    private IResult Receipt(JsonNode chk)
    {
        if (PaperEnd) return Error("x25");
        decimal total = 0, last = 0, paid = 0;
        foreach (var entry in chk["F"].AsArray())
        {
            if (entry["S"] is JsonNode s)
            {
                if (!Departments.Any(d => d.id == (int)(s["dep"] ?? 0))) return Error("x0B");
                last = (decimal)s["qty"] * (decimal)s["price"];
                total += last;
            }
            else if (entry["D"] is JsonNode d)
            {
                var baseValue = d["all"] != null ? total : last;
                total += d["sum"] != null ? (decimal)d["sum"] : Math.Round(baseValue * (decimal)d["prc"] / 100m, 2);
            }
            else if (entry["P"] is JsonNode p)
            {
                paid += (decimal)p["Sum"];
            }
        }
        if (paid < total) return Error("x34");
        Receipts.Add(chk);
        return Results.Json(new { Id = Receipts.Count, No = Receipts.Count, DateTime = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), F = chk["F"] });
    }

    public async ValueTask DisposeAsync()
    {
        cts.Cancel();
        ssdp.Dispose();
        await app.StopAsync();
        await app.DisposeAsync();
    }
}

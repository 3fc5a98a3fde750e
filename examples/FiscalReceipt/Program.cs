// Sends a receipt read from a JSON file to a fiscal printer and prints the driver's result.
//   dotnet run --project examples/FiscalReceipt -- <type> [address] [receipt.json] [password]
// type: micrelec, quorion, aq, infocarina, custom, sam4s (address host:port), asso (address ip,
// password = the device's service password), ipcash, prolink (address = file path, '*' = a number).
// Without an address, or with "standin", the matching loopback stand-in from stubs/FiscalPrinters
// is started and the receipt goes to it; what it received is printed afterwards.
using System.Net;
using System.Text;
using System.Text.Json;
using FiscalPrinters;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Fiscal;
using PrisaRix.Hardware.Fiscal.MicrelecProtocol;

if (args.Length < 1)
{
    Console.WriteLine("usage: FiscalReceipt <micrelec|quorion|aq|infocarina|custom|sam4s|asso|ipcash|prolink> [address|standin] [receipt.json] [password]");
    return 2;
}
string type = args[0].ToLowerInvariant();
string address = args.Length > 1 ? args[1] : "standin";
string file = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "receipt.json");
string password = args.Length > 3 ? args[3] : "service";
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var greek = Encoding.GetEncoding(1253);

var receipt = JsonSerializer.Deserialize<Receipt>(File.ReadAllText(file));

object standIn = null;
Func<IEnumerable<string>> standInReceived = () => Array.Empty<string>();
if (address == "standin")
{
    switch (type)
    {
        case "custom": var c = new CustomPrinterPeer(); standIn = c; standInReceived = () => c.Received; address = "127.0.0.1:" + c.Port; break;
        case "sam4s": var s = new Sam4sPrinterPeer(); standIn = s; standInReceived = () => s.Received; address = "127.0.0.1:" + s.Port; break;
        case "asso": var a = new AssoPrinterPeer(password); standIn = a; standInReceived = () => a.Received; address = "127.0.0.1"; break;
        case "ipcash":
        case "prolink":
            var folder = Path.Combine(Path.GetTempPath(), "FiscalReceipt-" + type);
            var f = new FileDropPrinterPeer(folder, greek); standIn = f; standInReceived = () => f.Collect(); address = Path.Combine(folder, "receipt_*.txt"); break;
        default: var m = new MicrelecPrinterPeer(); standIn = m; standInReceived = () => m.Received; address = "127.0.0.1:" + m.Port; break;
    }
}

(string host, int port) HostPort() => (address.Split(':')[0], int.Parse(address.Split(':')[1]));
ICommunicationManager Micrelec() => new Micrelec2NETCommunicationManager(new TCPCommunicator(HostPort().host, HostPort().port));

IFiscalPrinter printer = type switch
{
    "micrelec" => new MicrelecFiscalPrinter(Micrelec()),
    "quorion" => new QuorionFiscalPrinter(Micrelec()),
    "aq" => new AQFiscalPrinter(Micrelec()),
    "infocarina" => new InfoCarinaFiscalPrinter(Micrelec()),
    "custom" => new CustomFiscalPrinter(HostPort().host, HostPort().port),
    "sam4s" => new Sam4sFiscalPrinter(new TCPCommunicator(HostPort().host, HostPort().port)),
    "asso" => new ASSOFiscalPrinter(IPAddress.Parse(address)) { ServicePassword = password },
    "ipcash" => new IpCashFiscalPrinter(address, greek),
    "prolink" => new ProlinkFiscalPrinter(address, greek),
    _ => throw new ArgumentException("unknown printer type " + type)
};

Console.WriteLine($"{printer.GetType().Name} at {address}: open {await printer.OpenAsync()}");
try
{
    Console.WriteLine($"SendReceiptAsync: {await printer.SendReceiptAsync(receipt)}");
}
catch (Exception e)
{
    Console.WriteLine($"SendReceiptAsync threw {e.GetType().Name}: {e.Message}");
}
if (standIn != null)
{
    Console.WriteLine("stand-in received:");
    foreach (var line in standInReceived()) Console.WriteLine("  " + line.Replace("\r", "").Replace("\n", "\n  "));
    if (standIn is IDisposable d) d.Dispose();
    if (standIn is IAsyncDisposable ad) await ad.DisposeAsync();
}
return 0;

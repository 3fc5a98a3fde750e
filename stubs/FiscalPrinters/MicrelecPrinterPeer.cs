// Stand-in for a Greek fiscal printer of the Micrelec family (Micrelec, Quorion, AQ, InfoCarina)
// on its TCP port. It speaks the frame protocol of PrisaRix.Hardware.Fiscal.MicrelecProtocol:
// ENQ is answered with ACK; a request is STX, fields each followed by '/', two checksum digits
// (low byte of the byte sum, mod 100), ETX, in ISO-8859-7. A good request is answered with ACK and
// a reply frame "error/status1/status2/data.../checksum" (NAK for a bad checksum). It keeps the
// device's state: the open receipt, closed receipts, X/Z counters, header lines, departments.
using System.Globalization;
using System.Text;

namespace FiscalPrinters;

public class MicrelecPrinterPeer : TcpPeer
{
    private const byte STX = 2, ETX = 3, ENQ = 5, ACK = 6, NAK = 0x15;
    private static readonly Encoding Greek;

    static MicrelecPrinterPeer()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Greek = Encoding.GetEncoding(28597);
    }

    public class PrintedReceipt
    {
        public List<string> Lines { get; } = new();
        public decimal Total { get; set; }
        public decimal Paid { get; set; }
        public string[] Customer { get; set; }
    }

    private PrintedReceipt open;
    private decimal lastLine;
    private bool zPending;

    public List<PrintedReceipt> Receipts { get; } = new();
    public int XReports { get; private set; }
    public int ZReports { get; private set; }
    public decimal DayTotal { get; private set; }
    public decimal[] VatRates { get; } = { 24m, 13m, 6m, 17m, 0m };
    /// <summary>Departments 1..n: description, VAT category (1-5 = A-E), price, max price.</summary>
    public List<(string Descr, int Vat, decimal Price, decimal MaxPrice)> Departments { get; } = new()
    {
        ("ΦΑΓΗΤΟ", 2, 0m, 500m),
        ("ΠΟΤΑ", 1, 0m, 500m),
    };
    /// <summary>Header lines: text, style (0 plain, 1 DH, 2 DW, 3 both, 4 bold), alignment (0 centre, 1 left, 2 right).</summary>
    public List<(string Text, int Style, int Align)> Headers { get; } = new()
    {
        ("ΚΑΤΑΣΤΗΜΑ", 4, 0),
        ("ΑΦΜ 000000000", 0, 0),
    };

    public MicrelecPrinterPeer(int port = 0) : base(port) { }

    protected override byte[] Handle(List<byte> input)
    {
        if (input[0] != STX)
        {
            byte b = input[0];
            input.RemoveAt(0);
            return b == ENQ ? new[] { ACK } : Array.Empty<byte>();
        }
        int etx = input.IndexOf(ETX);
        if (etx < 0) return null;
        var frame = input.GetRange(1, etx - 1).ToArray();
        input.RemoveRange(0, etx + 1);
        if (frame.Length < 2 || Checksum(frame.AsSpan(0, frame.Length - 2)) != Encoding.ASCII.GetString(frame, frame.Length - 2, 2))
            return new[] { NAK };

        var fields = Greek.GetString(frame, 0, frame.Length - 2).Split('/').ToList();
        fields.RemoveAt(fields.Count - 1);
        Record(string.Join("/", fields));
        var reply = Execute(fields[0], fields.Skip(1).ToArray());

        var body = Greek.GetBytes(string.Join("/", reply.Select(x => x.ToString())) + "/");
        var answer = new List<byte> { ACK, STX };
        answer.AddRange(body);
        answer.AddRange(Encoding.ASCII.GetBytes(Checksum(body)));
        answer.Add(ETX);
        return answer.ToArray();
    }

    private static string Checksum(ReadOnlySpan<byte> data)
    {
        int sum = 0;
        foreach (var b in data) sum += b;
        return ((sum & 0xFF) % 100).ToString("D2");
    }

    /// <summary>Amounts arrive as "1234.50", with '.' as the decimal point and no group separator.</summary>
    private static decimal Num(string s) => decimal.Parse(s, CultureInfo.InvariantCulture);

    private static string Amount(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

    private List<object> Reply(int error, params object[] data)
    {
        var r = new List<object> { error, PaperEnd ? "01" : "00", "00" };
        r.AddRange(data);
        return r;
    }

    private List<object> Execute(string command, string[] f)
    {
        switch (command)
        {
            case "?":
            case "q":
                return Reply(0);
            case "v":
                return Reply(0, "MICRELEC STAND-IN", "1.0");
            case "3":
                {
                    if (PaperEnd) return Reply(44);
                    int k = f[0] is "S" or "R" or "V" ? 1 : 0;
                    string type = k == 1 ? f[0] : "S";
                    if (f.Length < k + 6) return Reply(1);
                    int dep = int.Parse(f[k + 4]);
                    if (dep < 1 || dep > Departments.Count) return Reply(8);
                    decimal line = Num(f[k + 2]) * Num(f[k + 3]);
                    if (type != "S") line = -line;
                    open ??= new PrintedReceipt();
                    open.Lines.Add($"{type} {f[k]} {f[k + 2]} x {f[k + 3]} D{dep}");
                    open.Total += line;
                    lastLine = line;
                    return Reply(0);
                }
            case "4":
                {
                    if (open == null) return Reply(70);
                    decimal value = Num(f[0]);
                    bool surcharge = f[3] == "1", onTotal = f[4] == "1", amount = f[5] == "1";
                    decimal baseValue = onTotal ? open.Total : lastLine;
                    decimal adj = amount ? value : Math.Round(baseValue * value / 100m, 2);
                    if (!surcharge) adj = -adj;
                    open.Total += adj;
                    open.Lines.Add($"{(surcharge ? "+" : "-")} {f[1]} {Amount(adj)}");
                    return Reply(0);
                }
            case "2":
                if (open != null) return Reply(20);
                open = new PrintedReceipt { Customer = f };
                return Reply(0);
            case "J":
            case "j":
                if (open == null) return Reply(70);
                open.Lines.AddRange(f.Where(x => x.Trim().Length > 0 && x != "0"));
                return Reply(0);
            case "5":
                {
                    if (open == null) return Reply(70);
                    open.Paid += Num(f[1]);
                    open.Lines.Add($"{f[2]} {f[1]}");
                    if (open.Paid >= open.Total)
                    {
                        DayTotal += open.Total;
                        Receipts.Add(open);
                        open = null;
                    }
                    return Reply(0);
                }
            case "+":
                open = null;
                return Reply(0);
            case "x":
                switch (f.Length > 0 ? f[0] : "")
                {
                    case "1":
                        if (PaperEnd) return Reply(44);
                        XReports++;
                        return Reply(0);
                    case "7":
                        if (open != null) return Reply(20);
                        if (PaperEnd) return Reply(44);
                        zPending = true;
                        return Reply(0);
                    case "10":
                        if (!zPending) return Reply(4);
                        zPending = false;
                        ZReports++;
                        DayTotal = 0;
                        return Reply(0);
                    case "11":
                        if (!zPending) return Reply(4);
                        zPending = false;
                        return Reply(0);
                }
                return Reply(4);
            case "O":
                {
                    var data = new List<object> { Headers.Count.ToString("X") };
                    foreach (var h in Headers)
                    {
                        data.Add(h.Text);
                        data.Add(h.Style);
                        data.Add(h.Align);
                    }
                    return Reply(0, data.ToArray());
                }
            case "L":
                {
                    if (f.Length % 3 != 0) return Reply(4);
                    Headers.Clear();
                    for (int i = 0; i < f.Length; i += 3)
                        Headers.Add((f[i + 1], int.Parse(f[i]), int.Parse(f[i + 2])));
                    return Reply(0);
                }
            case "e":
                return Reply(0, VatRates.Select(Amount).ToArray());
            case "d":
                {
                    int n = int.Parse(f[0]);
                    if (n < 1 || n > Departments.Count) return Reply(8);
                    var d = Departments[n - 1];
                    return Reply(0, d.Descr, d.Vat, 1, Amount(d.Price), Amount(d.MaxPrice));
                }
        }
        return Reply(6);
    }
}

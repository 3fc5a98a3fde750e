// Stand-in for a Custom (Greek) fiscal printer on its TCP port. It speaks the framed text protocol
// of PrisaRix.Hardware.Fiscal.CustomBase: STX, two-digit frame counter, '0', the command text in
// windows-1253, two checksum digits (byte sum of counter..command mod 100), ETX. A good frame is
// answered with ACK and a reply frame carrying "OK" or "ERRnn" (16 = paper end); a bad checksum
// with NAK. It keeps the open receipt, closed receipts, invoice customer and Z state.
using System.Globalization;
using System.Text;

namespace FiscalPrinters;

/// <summary>
/// Handle consumes at most one frame per call: it drops a leading byte that is not STX and returns
/// an empty array, returns null while no ETX is buffered, and answers NAK to a frame shorter than
/// five bytes or with a wrong checksum. Execute matches the command text by prefix or exact code.
/// Sale lines open a receipt implicitly, payments add to Paid, and closing needs Paid at least
/// Total. A stored customer record lets the next invoice command open a receipt. A Z report needs a
/// prior 20021 with no open receipt; 20071 then counts it, and 20070 clears it without counting.
/// Unknown commands get ERR01.
/// </summary>
public class CustomPrinterPeer : TcpPeer
{
    private const byte STX = 2, ETX = 3, ACK = 6, NAK = 0x15;
    private static readonly Encoding Greek;

    static CustomPrinterPeer()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Greek = Encoding.GetEncoding("windows-1253");
    }

    public class PrintedReceipt
    {
        public List<string> Lines { get; } = new();
        public decimal Total { get; set; }
        public decimal Paid { get; set; }
        public List<string> Customer { get; set; }
        public bool Invoice { get; set; }
    }

    private PrintedReceipt open;
    private decimal lastLine;
    private bool zPending;
    private List<string> customer;

    public List<PrintedReceipt> Receipts { get; } = new();
    public int ZReports { get; private set; }

    public CustomPrinterPeer(int port = 0) : base(port) { }

    protected override byte[] Handle(List<byte> input)
    {
        if (input[0] != STX)
        {
            input.RemoveAt(0);
            return Array.Empty<byte>();
        }
        int etx = input.IndexOf(ETX);
        if (etx < 0) return null;
        var frame = input.GetRange(1, etx - 1).ToArray();
        input.RemoveRange(0, etx + 1);
        if (frame.Length < 5 || Checksum(frame.AsSpan(0, frame.Length - 2)) != Encoding.ASCII.GetString(frame, frame.Length - 2, 2))
            return new[] { NAK };

        string counter = Encoding.ASCII.GetString(frame, 0, 2);
        string command = Greek.GetString(frame, 3, frame.Length - 5);
        Record(command);
        string result = Execute(command);

        var body = Greek.GetBytes(counter + "0" + result);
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
        return (sum % 100).ToString("00");
    }

    private static decimal Cents(string s) => decimal.Parse(s, CultureInfo.InvariantCulture) / 100m;

    /// <summary>Reads a two-digit length and that many characters.</summary>
    private static string Text(string s, ref int pos)
    {
        int len = int.Parse(s.Substring(pos, 2));
        pos += 2;
        var t = s.Substring(pos, len);
        pos += len;
        return t;
    }

    private string Execute(string c)
    {
        if (c.StartsWith("3202")) return Line(c[4], c[5..]);
        if (c.StartsWith("3012"))
        {
            if (open == null) return "ERR10";
            int pos = 5;
            open.Lines.Add(Text(c, ref pos));
            return "OK";
        }
        if (c.StartsWith("300701"))
        {
            if (open == null) return "ERR10";
            int pos = 8;
            var descr = Text(c, ref pos);
            var amount = Cents(c[pos..]);
            open.Paid += amount;
            open.Lines.Add($"{descr} {amount:0.00}");
            return "OK";
        }
        switch (c)
        {
            case "3011":
                if (open == null) return "ERR10";
                return open.Paid >= open.Total ? "OK" : "ERR12";
            case "3013":
                if (open == null || open.Paid < open.Total) return "ERR10";
                Receipts.Add(open);
                open = null;
                return "OK";
            case "20021":
                if (open != null) return "ERR20";
                if (PaperEnd) return "ERR16";
                zPending = true;
                return "OK";
            case "20071":
            case "20070":
                if (!zPending) return "ERR04";
                zPending = false;
                if (c == "20071") ZReports++;
                return "OK";
        }
        if (c.StartsWith("710300000"))
        {
            int pos = 9;
            customer = new List<string>();
            for (int i = 0; i < 6; i++) customer.Add(Text(c, ref pos));
            return "OK";
        }
        if (c.StartsWith("7102300001"))
        {
            if (customer == null || open != null) return "ERR04";
            open = new PrintedReceipt { Customer = customer, Invoice = true };
            customer = null;
            return "OK";
        }
        return "ERR01";
    }

    /// <summary>
    /// "3202" then a sale line (type 1/9/4, dept, text, price, qty) or an operation on the
    /// receipt (2 surcharge, 3 discount, 6/7 percent, 8 cancel); the two are told apart by length.
    /// </summary>
    private string Line(char kind, string rest)
    {
        int len;
        bool isItem = "149".Contains(kind) && rest.Length >= 4 && int.TryParse(rest.Substring(2, 2), out len) && rest.Length == 4 + len + 16;
        if (isItem)
        {
            if (PaperEnd) return "ERR16";
            int pos = 2;
            string dep = rest[..2];
            string descr = Text(rest, ref pos);
            decimal price = Cents(rest.Substring(pos, 9));
            decimal qty = decimal.Parse(rest.Substring(pos + 9, 7), CultureInfo.InvariantCulture) / 1000m;
            decimal line = price * qty * (kind == '1' ? 1 : -1);
            open ??= new PrintedReceipt();
            open.Lines.Add($"{kind} {descr} {qty:0.000} x {price:0.00} D{dep}");
            open.Total += line;
            lastLine = line;
            return "OK";
        }
        else
        {
            int pos = 0;
            string descr = Text(rest, ref pos);
            decimal value = Cents(rest[pos..]);
            if (kind == '8')
            {
                open = null;
                return "OK";
            }
            if (open == null) return "ERR10";
            decimal adj = kind switch
            {
                '2' => value,
                '3' => -value,
                '6' => Math.Round(open.Total * value / 100m, 2),
                '7' => -Math.Round(open.Total * value / 100m, 2),
                _ => 0m
            };
            open.Total += adj;
            open.Lines.Add($"{descr} {adj:0.00}");
            return "OK";
        }
    }
}

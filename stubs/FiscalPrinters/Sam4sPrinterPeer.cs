// Stand-in for a Sam4s fiscal printer on its TCP port, speaking the packet protocol of
// PrisaRix.Hardware.Fiscal.Sam4sFiscalPrinter: ENQ (05) is answered with a 6-byte status
// (ACK, printer state '0' or '1' = paper end, fiscal state '0', 3-digit packet counter); a packet
// is STX, fields each followed by 0x0F, the checksum (byte sum of the fields mod 100, two digits), ETX. An
// item packet (0x20 'D' dept qty price total) is checked and answered with STX 0x20 0x0F
// error(2 hex digits) 0x0F printer-state 0x0F checksum ETX.
using System.Globalization;
using System.Text;

namespace FiscalPrinters;

public class Sam4sPrinterPeer : TcpPeer
{
    private const byte STX = 2, ETX = 3, ENQ = 5, ACK = 6, SEP = 0x0F;
    private int counter;

    /// <summary>Sale lines accepted, as "dept qty x price".</summary>
    public List<string> Items { get; } = new();

    public Sam4sPrinterPeer(int port = 0) : base(port) { }

    protected override byte[] Handle(List<byte> input)
    {
        if (input[0] != STX)
        {
            byte b = input[0];
            input.RemoveAt(0);
            if (b != ENQ) return Array.Empty<byte>();
            return new[] { ACK, (byte)(PaperEnd ? '1' : '0'), (byte)'0' }.Concat(Encoding.ASCII.GetBytes((counter % 1000).ToString("000"))).ToArray();
        }
        int etx = input.IndexOf(ETX);
        if (etx < 0) return null;
        var packet = input.GetRange(1, etx - 1).ToArray();
        input.RemoveRange(0, etx + 1);
        counter++;

        int last = Array.LastIndexOf(packet, SEP);
        string checksum = Encoding.ASCII.GetString(packet, last + 1, packet.Length - last - 1);
        int error = checksum == (packet.Take(last + 1).Sum(x => x) % 100).ToString("00") ? Execute(Split(packet, last)) : 0x04;
        return Answer(packet[0], error);
    }

    private static List<string> Split(byte[] packet, int last)
    {
        var fields = new List<string>();
        int start = 0;
        for (int i = 0; i <= last; i++)
        {
            if (packet[i] != SEP) continue;
            fields.Add(Encoding.ASCII.GetString(packet, start, i - start));
            start = i + 1;
        }
        return fields;
    }

    private int Execute(List<string> f)
    {
        Record(string.Join("|", f.Skip(1)));
        if (f.Count < 7 || f[1] != "D") return 0x07;
        decimal qty = decimal.Parse(f[3], CultureInfo.InvariantCulture);
        decimal price = decimal.Parse(f[4], CultureInfo.InvariantCulture);
        decimal total = decimal.Parse(f[5], CultureInfo.InvariantCulture);
        if (qty * price != total) return 0x20;
        if (PaperEnd) return 0x00;
        Items.Add($"{int.Parse(f[2])} {qty} x {price}");
        return 0x00;
    }

    private byte[] Answer(byte code, int error)
    {
        var reply = new List<byte> { STX, code, SEP };
        reply.AddRange(Encoding.ASCII.GetBytes(error.ToString("X2")));
        reply.Add(SEP);
        reply.Add((byte)(PaperEnd ? '1' : '0'));
        reply.Add(SEP);
        reply.AddRange(Encoding.ASCII.GetBytes((reply.Sum(x => x) % 100).ToString("00")));
        reply.Add(ETX);
        return reply.ToArray();
    }
}

// Stand-in for the network side of a fiscal printer: the TCP socket a device listens on.
// A loopback listener that hands every received byte to the device peer built on it (Micrelec,
// Custom, Sam4s) and writes back its answers. Tests and the example start one on 127.0.0.1.
using System.Net;
using System.Net.Sockets;

namespace FiscalPrinters;

public abstract class TcpPeer : IDisposable
{
    private readonly TcpListener listener;
    private readonly CancellationTokenSource cts = new();
    private readonly List<string> received = new();

    public int Port { get; }

    /// <summary>When set, the device answers as a printer without paper, in its own format.</summary>
    public bool PaperEnd { get; set; }

    /// <summary>Every command the device accepted, in order, as text.</summary>
    public IReadOnlyList<string> Received { get { lock (received) return received.ToList(); } }

    protected TcpPeer(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = AcceptLoopAsync();
    }

    protected void Record(string command)
    {
        lock (received) received.Add(command);
    }

    /// <summary>
    /// Takes one unit (a control byte or a whole frame) from the front of input and returns the
    /// bytes to answer with; returns null while the unit is still incomplete.
    /// </summary>
    protected abstract byte[] Handle(List<byte> input);

    private async Task AcceptLoopAsync()
    {
        try
        {
            while (!cts.IsCancellationRequested)
            {
                var client = await listener.AcceptTcpClientAsync(cts.Token);
                _ = ServeAsync(client);
            }
        }
        catch (Exception) { }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                var buffer = new byte[4096];
                var input = new List<byte>();
                while (!cts.IsCancellationRequested)
                {
                    int n = await stream.ReadAsync(buffer, cts.Token);
                    if (n == 0) break;
                    input.AddRange(buffer.Take(n));
                    byte[] answer;
                    while (input.Count > 0 && (answer = Handle(input)) != null)
                    {
                        if (answer.Length > 0) await stream.WriteAsync(answer, cts.Token);
                    }
                }
            }
            catch (Exception) { }
        }
    }

    public void Dispose()
    {
        cts.Cancel();
        listener.Stop();
    }
}

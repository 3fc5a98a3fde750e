// Stand-in for the back-office server's notifications hub (TCP, port 1050), the peer that
// FenteTia.Notifications.FenleViaNotifications connects to. It reads each client's handshake
// (optional 36-byte tenant key, Int32 station, one byte per subscribed NotifyTypes), keeps its
// subscriptions, sends the ENQ keep-alive and pushes length-prefixed frames of subscribed types.
using System.Net;
using System.Net.Sockets;
using System.Text;
using FenteTia.Notifications;

namespace FenleViaServer;

public class NotificationsHub : IDisposable
{
    class Client
    {
        public TcpClient Tcp;
        public NetworkStream Stream;
        public string TenantKey;
        public int Station;
        public HashSet<byte> Types;
        public readonly SemaphoreSlim WriteLock = new(1, 1);
    }

    static readonly byte[] KeepAliveFrame = { 0x05, 0x05, 0x05, 0x05 };

    readonly TcpListener listener;
    readonly List<Client> clients = new();
    readonly CancellationTokenSource stop = new();

    public TimeSpan KeepAlive { get; set; } = TimeSpan.FromSeconds(15);

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>Clients whose handshake was read: station and subscribed types.</summary>
    public int ClientCount { get { lock (clients) return clients.Count; } }

    /// <summary>Clients whose handshake subscribed to <paramref name="type"/>.</summary>
    public int Watching(NotifyTypes type) { lock (clients) return clients.Count(c => c.Types.Contains((byte)type)); }

    public NotificationsHub(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = AcceptLoop();
        _ = KeepAliveLoop();
    }

    async Task AcceptLoop()
    {
        while (!stop.IsCancellationRequested)
        {
            TcpClient tcp;
            try { tcp = await listener.AcceptTcpClientAsync(stop.Token); }
            catch (Exception) { return; }
            _ = Serve(tcp);
        }
    }

    /// <summary>
    /// The handshake has no count and no terminator: it ends when no byte came for 200 ms. A tenant
    /// key is present when the first 36 bytes read as a GUID.
    /// </summary>
    async Task Serve(TcpClient tcp)
    {
        var stream = tcp.GetStream();
        var received = new List<byte>();
        var buffer = new byte[256];
        var lastByte = DateTime.UtcNow;
        try
        {
            while (!stop.IsCancellationRequested)
            {
                if (stream.DataAvailable)
                {
                    int n = await stream.ReadAsync(buffer);
                    if (n == 0) break;
                    received.AddRange(buffer.AsSpan(0, n).ToArray());
                    lastByte = DateTime.UtcNow;
                }
                else if (DateTime.UtcNow - lastByte > TimeSpan.FromMilliseconds(received.Count == 0 ? 5000 : 200))
                {
                    break;
                }
                else
                {
                    await Task.Delay(20);
                }
            }
        }
        catch (Exception) { }

        var bytes = received.ToArray();
        int pos = 0;
        string key = null;
        if (bytes.Length >= 40 && Guid.TryParse(Encoding.ASCII.GetString(bytes, 0, 36), out _))
        {
            key = Encoding.ASCII.GetString(bytes, 0, 36);
            pos = 36;
        }
        if (bytes.Length < pos + 4)
        {
            tcp.Dispose();
            return;
        }
        var client = new Client
        {
            Tcp = tcp,
            Stream = stream,
            TenantKey = key,
            Station = BitConverter.ToInt32(bytes, pos),
            Types = bytes.Skip(pos + 4).ToHashSet()
        };
        lock (clients) clients.Add(client);

        // Bytes after the handshake are ignored; the read only tells when the client has gone.
        try
        {
            while (await stream.ReadAsync(buffer, stop.Token) > 0) { }
        }
        catch (Exception) { }
        Drop(client);
    }

    void Drop(Client client)
    {
        lock (clients) clients.Remove(client);
        client.Tcp.Dispose();
    }

    async Task KeepAliveLoop()
    {
        while (!stop.IsCancellationRequested)
        {
            try { await Task.Delay(KeepAlive, stop.Token); }
            catch (OperationCanceledException) { return; }
            Client[] all;
            lock (clients) all = clients.ToArray();
            foreach (var c in all)
                await Send(c, KeepAliveFrame);
        }
    }

    /// <summary>
    /// Sends [UInt32 length][type][payload] to every client subscribed to the type.
    /// </summary>
    public void Publish(NotifyTypes type, byte[] payload)
    {
        var frame = new byte[4 + 1 + payload.Length];
        BitConverter.GetBytes((uint)(1 + payload.Length)).CopyTo(frame, 0);
        frame[4] = (byte)type;
        payload.CopyTo(frame, 5);
        Client[] targets;
        lock (clients) targets = clients.Where(c => c.Types.Contains((byte)type)).ToArray();
        foreach (var c in targets)
            _ = Send(c, frame);
    }

    async Task Send(Client client, byte[] frame)
    {
        await client.WriteLock.WaitAsync();
        try
        {
            await client.Stream.WriteAsync(frame);
        }
        catch (Exception)
        {
            Drop(client);
        }
        finally
        {
            client.WriteLock.Release();
        }
    }

    public void Dispose()
    {
        stop.Cancel();
        listener.Stop();
        Client[] all;
        lock (clients) all = clients.ToArray();
        foreach (var c in all)
            Drop(c);
    }
}

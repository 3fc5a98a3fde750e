/*
 * Implements the communicator contract over UDP datagrams sent to one fixed remote endpoint.
 * Received datagrams are drained from the socket into a private byte list, and every read takes
 * bytes from the front of that list, so datagram boundaries are lost and reads see one continuous
 * stream. Wait methods poll every 10 ms until enough bytes, a target byte, a timeout or
 * cancellation. Writes log and swallow exceptions, returning false; character and line reads and
 * GetSettings throw NotSupportedException.
 */
using System.Net;
using System.Net.Sockets;

namespace PrisaRix.Hardware;

public class UDPCommunicator : UdpClient, ICommunicator
{
    /// <summary>
    /// Counts buffered bytes plus bytes still queued in the socket, which may span several
    /// datagrams.
    /// </summary>
    public int BytesToRead => internal_buffer.Count + Client.Available;
    public int WriteTimeout
    {
        get => Client.SendTimeout;
        set => Client.SendTimeout = value;
    }

    /// <summary>
    /// IsBound becomes true once the socket has a local endpoint, e.g. after the constructor's Bind
    /// or a first send.
    /// </summary>
    public bool IsOpen => Client.IsBound;
    private bool _MultiReadBytes = false;
    public bool MultiReadBytes
    {
        get { return _MultiReadBytes; }
        set
        {
            _MultiReadBytes = value;
            // Setting true starts a buffered log line with a tick-count prefix; setting false ends
            // that line.
            if (value)
                Logger?.LogBufferedEvent(Environment.TickCount + " R: ", Logging.LogType.Info, Logging.LogDirection.Receive);
            else
                Logger?.LogBufferedEvent(Environment.NewLine, Logging.LogType.Info, Logging.LogDirection.Receive);
        }
    }
    public Logging.ILogger? Logger { get; set; }
    /// <summary>
    /// Holds received bytes not yet consumed, oldest first; every read and wait method takes from
    /// its front.
    /// </summary>
    List<byte> internal_buffer = new List<byte>();

    public UDPCommunicator(string ip, int port, Logging.ILogger? logger = null, bool sameLocalAndRemotePort = false)
    {
        Logger = logger == null ? new Logging.BlackholeLogger() : logger;
        // Binding to all interfaces on the remote port lets replies addressed to that same port
        // arrive; otherwise the local port is picked on the first send.
        if (sameLocalAndRemotePort)
            Client.Bind(new IPEndPoint(IPAddress.Parse("0.0.0.0"), port));
        Client.ReceiveBufferSize = int.MaxValue;
        RemoteIpEndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
        Client.ReceiveTimeout = 8000;
    }

    /// <summary>
    /// Each step swallows its exception, so Close also completes on a socket that was never
    /// connected or is already closed.
    /// </summary>
    public void Close()
    {
        try
        {
            Client.Disconnect(false);
        }
        catch
        {
        }
        try
        {
            base.Close();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Pulls every pending datagram into the list before clearing it; datagrams that arrive
    /// afterwards survive the discard.
    /// </summary>
    public async Task DiscardInBufferAsync()
    {
        while (Available > 0)
            await ReadAllSocketDataInBufferAsync();
        internal_buffer.Clear();
    }

    /// <summary>
    /// Performs no network setup: it only logs a session banner, so the timeout is unused and the
    /// result is true unless the logger throws.
    /// </summary>
    public Task<bool> StartAsync(int timeout)
    {
        try
        {
            Logger?.LogEvent("New session" + Environment.NewLine + new string('-', 20), Logging.LogType.Info, Logging.LogDirection.Inter);
            return Task.FromResult(true);
        }
        catch (Exception e)
        {
            Logger?.LogEvent("CONNECT " + e.Message, Logging.LogType.Err, Logging.LogDirection.Send);
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Destination of every send, set once from the constructor's ip and port.
    /// </summary>
    IPEndPoint RemoteIpEndPoint;

    public async Task<bool> WriteAsync(byte[] buff)
    {
        return await WriteAsync(buff, 0, buff.Length);
    }


    public async Task<bool> WriteAsync(byte[] buff, int offset, int count)
    {
        try
        {
            // Only single-byte ENQ or ACK writes are logged; other data goes out unlogged.
            if (buff?.Length > 0 && buff.Length == 1)
            {
                if (buff[0] == '\x05')
                {
                    Logger?.LogEvent("ENQ", Logging.LogType.Info, Logging.LogDirection.Send);
                } else if (buff[0] == '\x06')
                {
                    Logger?.LogEvent("ACK", Logging.LogType.Info, Logging.LogDirection.Send);
                }
            }

            // A nonzero offset copies the tail into a new array, since this SendAsync takes a
            // buffer and length only; e.g. offset 2, count 3 on a 10-byte array sends bytes 2 to
            // 4. True only if all count bytes were sent.
            if (offset > 0)
            {
                if (await SendAsync(buff.Skip(offset).ToArray(), count, RemoteIpEndPoint) == count)
                    return true;
                else
                    return false;
            }
            else
            {
                if (await SendAsync(buff, count, RemoteIpEndPoint) == count)
                    return true;
                else
                    return false;
            }
        }
        catch (Exception e)
        {
            Logger?.LogEvent(e.Message, Logging.LogType.Err, Logging.LogDirection.Send);
            return false;
        }
    }
    
    public async Task<bool> WriteAsync(string text)
    {
        try
        {
            // Empty strings are sent but not logged; ASCII encoding turns characters outside that
            // range into '?'.
            if (text.Length > 0)
                Logger?.LogEvent(text, Logging.LogType.Info, Logging.LogDirection.Send);
            var buff = System.Text.Encoding.ASCII.GetBytes(text);
            // Unlike the byte overload, the sent length is not compared, so any completed send
            // returns true.
            await SendAsync(buff, buff.Length, RemoteIpEndPoint);
            return true;
        }
        catch (Exception e)
        {
            Logger?.LogEvent(e.Message, Logging.LogType.Err, Logging.LogDirection.Send);
            return false;
        }
    }
    public async Task<bool> WriteAsync(char[] buff, int offset, int count)
    {
        try
        {
            var b = System.Text.Encoding.ASCII.GetBytes(buff, offset, count);
            // Logs the whole char array, not just the slice, followed by the encoded slice as
            // dash-separated hex.
            Logger?.LogEvent(new string(buff) + Environment.NewLine + BitConverter.ToString(b), Logging.LogType.Info, Logging.LogDirection.Send);

            // count serves as the byte length because ASCII encodes one byte per char.
            await SendAsync(b, count, RemoteIpEndPoint);
            return true;
        }
        catch (Exception e)
        {
            Logger?.LogEvent(e.Message, Logging.LogType.Err, Logging.LogDirection.Send);
            return false;
        }
    }

    public async Task<int> ReadAsync(byte[] buff, int offset, int count)
    {
        // Moves at most one pending datagram into the list, then copies only if all count bytes
        // are buffered; otherwise it returns 0 and consumes nothing.
        await ReadAllSocketDataInBufferAsync();

        return await ReadFromInternalBufferAsync(buff, offset, count);
    }

    public async Task<bool> WaitReadAsync(byte[] buff, int bufferIndex, int count, CancellationToken cancellationToken)
    {
        // Cancellation is checked only between 10 ms delays, so a cancelled wait can run up to one
        // more delay.
        while (BytesToRead < count && !cancellationToken.IsCancellationRequested)
        {
            await Task.Delay(10);
        }

        if (BytesToRead >= count)
        {
            // Drains datagrams until the list alone holds count bytes, since ReadAsync pulls at
            // most one more datagram.
            while (internal_buffer.Count < count && Available > 0)
                await ReadAllSocketDataInBufferAsync();
            if (await ReadAsync(buff, bufferIndex, count) == count)
                return true;
            else
                return false;
        }
        else
        {
            return false;
        }

    }

    /// <summary>
    /// Receives only when bytes are pending, so it never blocks on an empty socket; each call
    /// appends one whole datagram.
    /// </summary>
    private async Task ReadAllSocketDataInBufferAsync()
    {
        if (Available > 0)
        {
            var receivedResults = await ReceiveAsync();

            internal_buffer.AddRange(receivedResults.Buffer);
        }
    }
    private Task<int> ReadFromInternalBufferAsync(byte[] buff, int offset, int count)
    {
        // All-or-nothing: with fewer than count bytes buffered it returns 0 and leaves the list
        // unchanged.
        if (count <= internal_buffer.Count)
        {
            internal_buffer.CopyTo(0, buff, offset, count);
            internal_buffer.RemoveRange(0, count);
            return Task.FromResult(count);
        }
        else
        {
            return Task.FromResult(0);
        }
    }
    /// <summary>
    /// Returns 0 when no byte is buffered or on any exception, the same value a received 0x00 byte
    /// gives.
    /// </summary>
    public async Task<int> ReadByteAsync()
    {
        try
        {
            byte[] buff = new byte[1];
            await ReadAllSocketDataInBufferAsync();
            await ReadFromInternalBufferAsync(buff, offset: 0, count: 1);
            return buff[0];
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public int ReadChar()
    {
        throw new NotSupportedException();
    }

    public string ReadExisting()
    {
        throw new NotSupportedException();
    }

    public string ReadLine()
    {
        throw new NotSupportedException();
    }

    public string[] GetSettings()
    {
        throw new NotSupportedException();
    }

    public Task FlushAsync()
    {
        return Task.CompletedTask;
    }

    public async Task<byte[]> WaitReadAsync(int count, int timeout)
    {

        // Checks only the list, pulling at most one datagram per pass, and returns null on timeout
        // without consuming anything; e.g. count 4 with one 6-byte datagram buffered returns its
        // first 4 bytes and keeps 2.
        DateTime startTime = DateTime.Now;
        while (internal_buffer.Count < count && DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout)
        {
            await ReadAllSocketDataInBufferAsync();
            await Task.Delay(10);
        }

        if (internal_buffer.Count >= count)
        {
            byte[] buff = new byte[count];
            if (await ReadFromInternalBufferAsync(buff, offset: 0, count) == count)
                return buff;
            else
                return null;
        }
        else
        {
            return null;
        }
    }

    public async Task<byte[]> WaitReadForByteAsync(byte b, int timeout)
    {
        DateTime startTime = DateTime.Now;
        // Returns everything up to and including the first occurrence of b; e.g. buffered 41 42 0D
        // 43 with b 0D returns 41 42 0D and keeps 43. Null on timeout, consuming nothing.
        while (!internal_buffer.Contains(b) && DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout)
        {
            await ReadAllSocketDataInBufferAsync();
            await Task.Delay(10);
        }

        if (internal_buffer.Contains(b))
        {
            int bIndex = internal_buffer.IndexOf(b);
            byte[] buff = new byte[bIndex + 1];
            await ReadFromInternalBufferAsync(buff, offset: 0, count: bIndex + 1);
            return buff;
        }
        else
        {
            return null;
        }

    }

    public Stream GetOutputStream()
    {
        // With ownsSocket false, disposing the returned stream leaves Client open; the stream does
        // not use RemoteIpEndPoint.
        return new NetworkStream(Client, ownsSocket: false);
    }
}

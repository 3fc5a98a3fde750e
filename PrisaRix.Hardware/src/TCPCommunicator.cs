/*
 * Carries ICommunicator traffic over one TCP connection, either opened later by StartAsync from an
 * IP and port or wrapped around an already connected TcpClient. Writes go straight to the network
 * stream and are flushed, and they return false instead of throwing on failure. Reads first drain
 * whatever the stream has available into an internal byte list and then serve requests from that
 * list all-or-nothing. Because of this, the wait methods poll every 10 ms until enough bytes are
 * buffered. Sent and received text goes to the logger, which is a do-nothing logger when none is
 * given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PrisaRix.Hardware.Logging;

namespace PrisaRix.Hardware
{
    public class TCPCommunicator : ICommunicator, IDisposable
    {
        private bool _MultiReadBytes;

        /// <summary>
        /// Turning this on writes a tick-count prefix to the buffered receive log, and turning it
        /// off ends that line, so together they bracket the single bytes that ReadByteAsync logs
        /// while it is on.
        /// </summary>
        public bool MultiReadBytes
        {
            get
            {
                return _MultiReadBytes;
            }
            set
            {
                _MultiReadBytes = value;
                if (value)
                {
                    this.Logger.LogBufferedEvent(Environment.TickCount.ToString() + " R: ", LogType.Info, LogDirection.Receive);
                }
                else
                {
                    this.Logger.LogBufferedEvent(Environment.NewLine, LogType.Info, LogDirection.Receive);
                }
            }
        }

        public ILogger Logger { get; set; }

        /// <summary>
        /// Bytes already taken off the stream but not yet returned to a caller; reads remove bytes
        /// from its front.
        /// </summary>
        private List<byte> internal_buffer = new();

        private IPEndPoint RemoteIpEndPoint;
        private NetworkStream stream;
        private TcpClient tcpSocket;

        /// <summary>
        /// Only stores the endpoint; nothing is connected until StartAsync, and until then stream
        /// is null, so IsOpen is false and writes fail.
        /// </summary>
        public TCPCommunicator(string ip, int port, ILogger logger = null)
        {
            if (logger == null)
                this.Logger = new BlackholeLogger();
            else
                this.Logger = logger;

            tcpSocket = new TcpClient();
            tcpSocket.ReceiveBufferSize = int.MaxValue;
            RemoteIpEndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
            tcpSocket.ReceiveTimeout = 8000;
        }

        /// <summary>
        /// Takes over the given client; its stream is taken only if the client is already
        /// connected, and a client without a remote endpoint is rejected.
        /// </summary>
        public TCPCommunicator(TcpClient connectedClient, ILogger logger = null)
        {
            if (logger == null)
                this.Logger = new BlackholeLogger();
            else
                this.Logger = logger;
            connectedClient.ReceiveBufferSize = int.MaxValue;
            if (connectedClient.Client.RemoteEndPoint == null) throw new Exception("RemoteEndPoint cannot be null");
            RemoteIpEndPoint = (IPEndPoint)connectedClient.Client.RemoteEndPoint;
            connectedClient.ReceiveTimeout = 8000;
            tcpSocket = connectedClient;
            if (tcpSocket.Connected)
            {
                stream = tcpSocket.GetStream();
            }
        }

        /// <summary>
        /// Counts buffered bytes plus bytes the socket reports as waiting, so it can be nonzero
        /// before any read has drained the socket.
        /// </summary>
        public int BytesToRead { get { return internal_buffer.Count + tcpSocket.Available; } }

        public int WriteTimeout
        {
            get
            {
                return tcpSocket.SendTimeout;
            }
            set
            {
                tcpSocket.SendTimeout = value;
            }
        }

        /// <summary>
        /// True only with a connected client, a stream, and no error reported by a 15 ms poll of
        /// the socket; Connected alone reflects the last operation, not the live link.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                if (tcpSocket.Connected && stream != null)
                {
                    if (tcpSocket.Client.Poll(15000, SelectMode.SelectError))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Without a stream, the client itself is disconnected and closed; with one, only the
        /// stream is closed. Any error is ignored.
        /// </summary>
        public void Close()
        {
            try
            {
                if (stream == null)
                {
                    if (tcpSocket.Client.Connected) tcpSocket.Client.Disconnect(true);
                    tcpSocket.Close();
                }
                else
                {
                    stream.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drains the socket first, so bytes that have already arrived are dropped too, not only
        /// those already buffered.
        /// </summary>
        public async Task DiscardInBufferAsync()
        {
            await ReadAllSocketDataInBufferAsync();
            internal_buffer.Clear();
        }

        /// <summary>
        /// Replaces the client with a new one on each call, so it can be called again after a
        /// failure; timeout is in milliseconds and cancels the connect.
        /// </summary>
        public async Task<bool> StartAsync(int timeout)
        {
            try
            {
                tcpSocket = new TcpClient();
                var cancel = new CancellationTokenSource(timeout);
                await tcpSocket.ConnectAsync(RemoteIpEndPoint.Address, RemoteIpEndPoint.Port, cancel.Token);
                stream = tcpSocket.GetStream();
                this.Logger.LogEvent("New session" + Environment.NewLine + new string('-', 20), LogType.Info, LogDirection.Inter);
                return true;
            }
            catch (Exception e)
            {
                // On failure, a fresh client with the usual buffer size and timeout is left in
                // place, so IsOpen stays false and a later StartAsync can retry.
                tcpSocket.Dispose();
                tcpSocket = new TcpClient();
                tcpSocket.ReceiveBufferSize = int.MaxValue;
                tcpSocket.ReceiveTimeout = 8000;
                Logger.LogEvent("CONNECT " + e.Message, LogType.Err, LogDirection.Send);
                return false;
            }
        }

        public async Task<bool> WriteAsync(byte[] buff)
        {
            return await WriteAsync(buff, 0, buff.Length);
        }

        public async Task<bool> WriteAsync(Stream stream)
        {
            try
            {
                await stream.CopyToAsync(this.stream);
                await this.stream.FlushAsync();
                return true;
            }
            catch (Exception e)
            {
                this.Logger.LogEvent(e.Message, LogType.Err, LogDirection.Send);
                return false;
            }
        }

        /// <summary>
        /// Single bytes are logged only when they are the ASCII control codes ENQ (5) or ACK (6);
        /// longer buffers are logged as the ASCII text of the given slice.
        /// </summary>
        public async Task<bool> WriteAsync(byte[] buff, int offset, int count)
        {
            try
            {
                if (buff != null && buff.Length > 0)
                {
                    if (buff.Length == 1)
                    {
                        if (buff[0] == 05)
                        {
                            this.Logger.LogEvent("ENQ", LogType.Err, LogDirection.Send);
                        }
                        else if (buff[0] == 06)
                        {
                            this.Logger.LogEvent("ACK", LogType.Err, LogDirection.Send);
                        }
                    }
                    else
                    {
                        this.Logger.LogEvent(Encoding.ASCII.GetString(buff, offset, count), LogType.Err, LogDirection.Send);
                    }
                }
                // An exception here, including one from a null stream before connecting, ends in
                // the catch and returns false.
                await stream.WriteAsync(buff, offset, count);
                await stream.FlushAsync();
                return true;
            }
            catch (Exception e)
            {
                this.Logger.LogEvent(e.Message, LogType.Err, LogDirection.Send);
                return false;
            }
        }

        public async Task<bool> WriteAsync(string text)
        {
            try
            {
                if (text.Length > 0)
                {
                    this.Logger.LogEvent(text, LogType.Info, LogDirection.Send);
                }
                var buff = Encoding.ASCII.GetBytes(text);
                await stream.WriteAsync(buff, 0, buff.Length);
                await stream.FlushAsync();
                return true;
            }
            catch (Exception e)
            {
                this.Logger.LogEvent(e.Message, LogType.Err, LogDirection.Send);
                return false;
            }
        }

        /// <summary>
        /// Only the array length is logged, not the text; ASCII encoding gives one byte per char,
        /// so count bytes are written.
        /// </summary>
        public async Task<bool> WriteAsync(char[] buff, int offset, int count)
        {
            try
            {
                this.Logger.LogEvent(buff?.Length.ToString(), LogType.Info, LogDirection.Send);
                var buffBytes = Encoding.ASCII.GetBytes(buff, offset, count);
                await stream.WriteAsync(buffBytes, 0, count);
                await stream.FlushAsync();
                return true;
            }
            catch (Exception e)
            {
                this.Logger.LogEvent(e.Message, LogType.Err, LogDirection.Send);
                return false;
            }
        }

        /// <summary>
        /// Returns either count or 0: if fewer than count bytes are buffered, nothing is copied and
        /// the buffered bytes stay for a later read. The log decodes the bytes as UTF-8, although
        /// writes use ASCII.
        /// </summary>
        public async Task<int> ReadAsync(byte[] buff, int offset, int count)
        {
            await ReadAllSocketDataInBufferAsync();
            var read = await ReadFromInternalBufferAsync(buff, offset, count);
            this.Logger.LogBufferedEvent(Encoding.UTF8.GetString(buff, offset, read), LogType.Info, LogDirection.Receive);
            return read;
        }

        /// <summary>
        /// Polls BytesToRead every 10 ms until count bytes are there or the token is cancelled;
        /// because BytesToRead includes bytes still in the socket, ReadAsync then drains them and
        /// returns the full count.
        /// </summary>
        public async Task<bool> WaitReadAsync(byte[] buff, int bufferIndex, int count, CancellationToken cancellationToken)
        {
            while (this.BytesToRead < count && !cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(10);
            }
            if (this.BytesToRead >= count)
            {
                if (await this.ReadAsync(buff, bufferIndex, count) == count) return true;
                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads one byte at a time while the stream reports data, synchronously despite the Task
        /// return, so it never waits for data that has not yet arrived.
        /// </summary>
        private Task ReadAllSocketDataInBufferAsync()
        {
            while (stream.DataAvailable)
            {
                internal_buffer.Add((byte)stream.ReadByte());
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// All-or-nothing: e.g. with 3 bytes buffered, a request for 5 copies nothing and returns
        /// 0, leaving the 3 bytes in place.
        /// </summary>
        private Task<int> ReadFromInternalBufferAsync(byte[] buff, int offset, int count)
        {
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
        /// Returns exactly count bytes, or null if they did not arrive within timeout milliseconds;
        /// on a timeout, bytes already buffered remain for later reads.
        /// </summary>
        public async Task<byte[]?> WaitReadAsync(int count, int timeout)
        {
            DateTime startTime = DateTime.Now;
            while (internal_buffer.Count < count && DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout)
            {
                await ReadAllSocketDataInBufferAsync();
                await Task.Delay(10);
            }
            if (internal_buffer.Count >= count)
            {
                byte[] buff = new byte[count];
                var read = await this.ReadFromInternalBufferAsync(buff, 0, count);
                if (read == count) return buff;
                else return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns everything up to and including the first b, e.g. buffered bytes 02 41 03 with b
        /// = 03 give all three bytes, or null when b has not arrived within timeout milliseconds.
        /// </summary>
        public async Task<byte[]?> WaitReadForByteAsync(byte b, int timeout)
        {
            DateTime startTime = DateTime.Now;
            while (!internal_buffer.Contains(b) && DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout)
            {
                await ReadAllSocketDataInBufferAsync();
                await Task.Delay(10);
            }
            if (internal_buffer.Contains(b))
            {
                var count = internal_buffer.IndexOf(b);
                byte[] buff = new byte[count + 1];
                await this.ReadFromInternalBufferAsync(buff, 0, count + 1);
                return buff;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// When nothing is buffered, the read copies nothing and 0 is returned, the same value as a
        /// received zero byte.
        /// </summary>
        public async Task<int> ReadByteAsync()
        {
            try
            {
                byte[] buff = new byte[1];
                await ReadAllSocketDataInBufferAsync();
                await this.ReadFromInternalBufferAsync(buff, 0, 1);
                if (this.MultiReadBytes)
                {
                    this.Logger.LogBufferedEvent(Encoding.UTF8.GetString(buff, 0, 1), LogType.Info, LogDirection.Receive);
                }
                return buff[0];
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Character, line and settings reads are not offered over TCP.
        /// </summary>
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

        /// <summary>
        /// Disposes only the stream, not the client.
        /// </summary>
        public void Dispose()
        {
            stream?.Dispose();
        }

        public async Task FlushAsync()
        {
            await stream?.FlushAsync();
        }


        /// <summary>
        /// Null until a connection has given the communicator a stream.
        /// </summary>
        public Stream GetOutputStream()
        {
            return stream;
        }
    }
}

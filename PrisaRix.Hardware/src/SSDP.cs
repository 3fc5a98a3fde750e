/*
 * Sends SSDP M-SEARCH requests for UPnP root devices over UDP and collects every reply,
 * lower-cased, in Results. StartDiscoveryAsync starts a background loop that sends the request
 * three times and then blocks on receiving. StopAsync cancels the loop and disposes the socket,
 * which makes the blocking receive throw, so the loop ends through its catch. StartDiscoveryAsync
 * must run before StopAsync, because it creates the token source and the task that StopAsync uses.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PrisaRix.Hardware
{
    public class SSDP : IDisposable
    {
        /// <summary>
        /// Filled by the background task while discovery runs, and cleared at each start.
        /// </summary>
        public List<string> Results { get; internal set; }
        private CancellationTokenSource cancellationTokenSource;
        private Task searchTask = null;
        private Socket sock;

        /// <summary>
        /// Where the M-SEARCH goes: the broadcast address on port 1900 unless set.
        /// </summary>
        public IPEndPoint SearchTarget { get; set; } = new IPEndPoint(IPAddress.Broadcast, 1900);

        public SSDP()
        {
            Results = new List<string>();
        }

        /// <summary>
        /// With a positive duration, the call returns only after discovery has run that long and
        /// stopped; with zero, it returns at once and the caller must call StopAsync.
        /// </summary>
        public async Task StartDiscoveryAsync(int durationMilisec = 0)
        {
            cancellationTokenSource = new CancellationTokenSource();
            Results.Clear();
            searchTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // If a stop was already requested, disposing here makes the next socket call
                    // throw, so the task ends through the catch without sending.
                    if (cancellationTokenSource.IsCancellationRequested)
                        sock.Dispose();
                    sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

                    string request = "M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nST:upnp:rootdevice\r\nMAN:\"ssdp:discover\"\r\nMX:3\r\n\r\n";
                    byte[] requestBytes = Encoding.ASCII.GetBytes(request);
                    IPEndPoint ipep = SearchTarget;

                    byte[] buffData = new byte[4096];
                    int bytes;
                    do
                    {
                        // Each round sends three copies, which gives the request more chances to
                        // arrive over UDP, where lost datagrams are not resent.
                        sock.SendTo(requestBytes, ipep);
                        sock.SendTo(requestBytes, ipep);
                        sock.SendTo(requestBytes, ipep);
                        do
                        {
                            // Receive blocks until a datagram arrives. The inner loop ends when a
                            // zero-length datagram is read, after which the requests are sent
                            // again unless stop was requested, or when the socket is disposed and
                            // Receive throws.
                            bytes = sock.Receive(buffData);
                            string answer = Encoding.ASCII.GetString(buffData, 0, bytes).ToLower();
                            Results.Add(answer);
                        } while (bytes > 0);
                    } while (!cancellationTokenSource.IsCancellationRequested);
                }
                catch (Exception)
                {
                }
            });
            if (durationMilisec > 0)
            {
                await Task.Delay(durationMilisec);
                await StopAsync();
            }
        }

        public async Task StopAsync()
        {
            cancellationTokenSource.Cancel();
            sock?.Dispose();
            // Waits for the background loop to finish after the dispose above unblocks it.
            await searchTask;
        }

        public void Dispose()
        {
            sock?.Dispose();
        }
    }
}

/*
 * Finds printers by broadcasting a fixed ASCII query over UDP and collecting replies until a
 * timeout, turning each reply into an IP address and a MAC string. State is shared across
 * searches: one UdpClient, bound once to the receive port, and the receive task held in
 * pendingReceive. Dispose releases the client, and CreateInstance is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrisaRix.Hardware.Printer.DiscoveryServices
{
    public class CustomPrinterDiscovery : IPrinterDiscovery, IDisposable
    {
        private const int SEND_PORT = 15000;
        private const int RECEIVE_PORT = 15001;
        /// <summary>
        /// Created and bound on the first search, then reused by later searches until Dispose.
        /// </summary>
        private UdpClient udpClient;
        private Task<UdpReceiveResult> pendingReceive;

        /// <summary>
        /// Where the query is sent: the broadcast address unless set.
        /// </summary>
        public string BroadcastAddress { get; set; } = "255.255.255.255";

        public async Task<IEnumerable<PrinterDiscoveryResult>> SearchAsync(int timeout)
        {
            var results = new List<PrinterDiscoveryResult>();
            if (udpClient == null)
            {
                udpClient = new UdpClient();
            }
            if (!udpClient.Client.IsBound)
            {
                udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, RECEIVE_PORT));
            }
            // 创建CancellationTokenSource
            var cancel = new CancellationTokenSource(timeout);

            // The receive loop starts before the query is sent and runs until the token cancels
            // after timeout milliseconds. Each wait inside it can itself last up to timeout, so a
            // search may take close to twice timeout.
            var receiveTask = Task.Run(async () =>
            {
                while (!cancel.IsCancellationRequested)
                {
                    try
                    {
                        var recTask = pendingReceive ?? udpClient.ReceiveAsync();
                        pendingReceive = recTask;
                        // A receive still pending at the timeout is kept and awaited again by the
                        // next loop or search.
                        await Task.WhenAny(recTask, Task.Delay(timeout));
                        if (recTask.IsCompleted)
                        {
                            pendingReceive = null;
                            var tmp = recTask.Result;
                            // The MAC is the text after the last '<' with the trailing '>'
                            // removed, then colons turned into dashes: a reply ending in
                            // <01:02:03:04:05:06> gives 01-02-03-04-05-06.
                            var macString = Encoding.ASCII.GetString(tmp.Buffer).Split('<').Last().TrimEnd('>');
                            macString = macString.Replace(":", "-");
                            results.Add(new PrinterDiscoveryResult()
                            {
                                IpAddress = tmp.RemoteEndPoint.Address.ToString(),
                                MacAddress = macString
                            });
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }

            }, cancel.Token);

            //发送
            var bytes = Encoding.ASCII.GetBytes("<CE><STSMOQ><0000>");
            udpClient.Send(bytes, bytes.Length, BroadcastAddress, SEND_PORT);
            await receiveTask;
            return results;
        }

        public void Dispose()
        {
            if (udpClient != null)
                udpClient.Dispose();
        }

        public IPrinter CreateInstance(PrinterDiscoveryResult result)
        {
            throw new NotSupportedException();
        }
    }
}

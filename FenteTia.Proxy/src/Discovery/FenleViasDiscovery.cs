using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace FenteTia.Discovery
{
    /// <summary>
    /// Finds servers on the LAN over UDP: sends the datagram "FENLEVIA_DISCOVER" (ASCII) to
    /// SearchAddress:SearchPort and collects every answer that comes back within Timeout. Each
    /// server answers to the sender with the JSON of a ServerInfo (at least Name); the address it
    /// answered from is its Ip unless the answer gives one. With no answer the search is sent again,
    /// up to Retries more times.
    /// </summary>
    public class FenleViasDiscovery
    {
        public const string SearchMessage = "FENLEVIA_DISCOVER";

        /// <summary>
        /// Where the search is sent; the LAN broadcast unless set (tests and local runs use
        /// 127.0.0.1).
        /// </summary>
        public static string SearchAddress { get; set; } = "255.255.255.255";

        public static int SearchPort { get; set; } = 31514;

        /// <summary>
        /// How long a found address stays valid before a server chosen by name is looked up again.
        /// </summary>
        public static TimeSpan IpLifetime { get; set; } = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Milliseconds to wait for answers after each search.
        /// </summary>
        public int Timeout { get; set; } = 3000;

        public int Retries { get; set; } = 1;

        public async Task<IEnumerable<ServerInfo>> SearchServers()
        {
            var servers = new List<ServerInfo>();
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            udp.EnableBroadcast = true;
            var request = Encoding.ASCII.GetBytes(SearchMessage);
            for (int attempt = 0; attempt <= Retries && servers.Count == 0; attempt++)
            {
                await udp.SendAsync(request, request.Length, SearchAddress, SearchPort);
                using var cts = new CancellationTokenSource(Timeout);
                try
                {
                    while (true)
                    {
                        var answer = await udp.ReceiveAsync(cts.Token);
                        ServerInfo server;
                        try
                        {
                            server = JsonSerializer.Deserialize<ServerInfo>(answer.Buffer);
                        }
                        catch (JsonException)
                        {
                            continue;
                        }
                        if (server?.Name == null)
                        {
                            continue;
                        }
                        if (string.IsNullOrEmpty(server.Ip))
                        {
                            server.Ip = answer.RemoteEndPoint.Address.ToString();
                        }
                        server.IpExpiresAt = DateTime.Now + IpLifetime;
                        if (!servers.Any(s => s.Name == server.Name && s.Ip == server.Ip))
                        {
                            servers.Add(server);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }
            return servers;
        }
    }
}

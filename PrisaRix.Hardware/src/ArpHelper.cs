/*
 * Finds a device's IPv4 address from its hardware address and opens a TCP connection to it. A
 * connect first tries the address cached for that hardware address, then a fresh ARP table read
 * through the injected handler, then a ping sweep of a /24 followed by a second ARP read. Every
 * address that an ARP read finds is stored in the cache. Only one sweep runs at a time, guarded by
 * a semaphore, and the sweep reports each probed address through OnPingResult.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PrisaRix.Hardware
{
    public class ArpHelper
    {
        public delegate void PingResultEventHandler(object sender, PrinterDiscoveryResult e);

        /// <summary>
        /// Raised twice per swept address: once before the ping, without PingResult set, as a
        /// progress notice, and once after it with the ping outcome.
        /// </summary>
        public event PingResultEventHandler OnPingResult;

        /// <summary>
        /// Maps a hardware address, in the form the caller passed it, to the last IPv4 address
        /// found for it; entries are added on every ARP match and removed when a connect to the
        /// cached address fails.
        /// </summary>
        private ConcurrentDictionary<string, string> ARPCache = new();

        /// <summary>
        /// Allows only one ping sweep at a time; see PingAllIps for how waiting callers are
        /// handled.
        /// </summary>
        private SemaphoreSlim arpPingAllSemaphore = new(1);

        /// <summary>
        /// Number of pings awaited together in each batch of a sweep.
        /// </summary>
        private int pingParallel;

        private IARPHandler arpHandler;

        /// <summary>
        /// The addresses whose /24 the ping sweep covers; null (the default) takes this host's IPv4 addresses.
        /// </summary>
        public IPAddress[] PingSweepAddresses { get; set; }

        public ArpHelper(IARPHandler arpHandler, int pingParallelCount = 10)
        {
            this.pingParallel = pingParallelCount;
            this.arpHandler = arpHandler;
        }

        /// <summary>
        /// Returns null rather than throwing when no connection could be made.
        /// </summary>
        public async Task<ICommunicator> CreateTCPCommunicatorAsync(string macAddress, int port, int timeout)
        {
            var socket = await ConnectToMacTCPAsync(macAddress, port, timeout);
            if (socket != null)
            {
                return new TCPCommunicator(socket);
            }
            return null;
        }

        /// <summary>
        /// Makes up to three connect attempts, each bounded by timeout milliseconds, with a ping
        /// sweep before the last one, so a miss can take several timeouts plus a full sweep.
        /// </summary>
        private async Task<TcpClient> ConnectToMacTCPAsync(string mac, int port, int timeout)
        {
            TcpClient sock = null;
            string ip;
            try
            {
                // On a miss, TryGetValue leaves ip null, so the sweep below covers every local
                // /24; after a failed cached connect, TryRemove hands back the old address, so the
                // sweep is limited to that address's /24.
                if (ARPCache.TryGetValue(mac, out ip))
                {
                    sock = new TcpClient();
                    var connTask = sock.ConnectAsync(ip, port);
                    // The connect races a delay; a connect that loses the race or faults counts as
                    // a failure and its socket is closed.
                    if (await Task.WhenAny(connTask, Task.Delay(timeout)) == connTask && connTask.IsCompletedSuccessfully)
                    {
                        return sock;
                    }
                    else
                    {
                        sock.Close();
                        sock.Dispose();
                        sock = null;
                        ARPCache.TryRemove(mac, out ip);
                    }
                }

                sock = await ARPAndConnectAsync(mac, port, timeout);
                if (sock != null)
                {
                    return sock;
                }
                // Pinging makes hosts on the subnet answer, which gives the OS ARP table entries
                // for them before the second lookup.
                await PingAllIps(ip);
                sock = await ARPAndConnectAsync(mac, port, timeout);
                if (sock != null)
                {
                    return sock;
                }
                sock.Close();

                return null;
            }
            catch (Exception)
            {
                sock?.Dispose();
                return null;
            }
        }

        private async Task<TcpClient> ARPAndConnectAsync(string mac, int port, int timeout)
        {
            var res = await arpHandler.ExecuteARP();
            // Compares lower-cased strings, so letter case may differ but the separator must match
            // the handler's output: AA-BB-CC-DD-EE-FF matches aa-bb-cc-dd-ee-ff, but
            // aa:bb:cc:dd:ee:ff does not; the first matching row wins.
            var foundIP = res.Where(x => x.MacAddress.ToLower() == mac.ToLower()).Select(x => x.IpAddress).FirstOrDefault();
            if (foundIP != null)
            {
                try
                {
                    TcpClient? sock = new();
                    // The cache is updated before connecting, so the address stays cached even
                    // when this connect times out.
                    ARPCache.AddOrUpdate(mac, foundIP, (key, old) => { return foundIP; });
                    var connTask = sock.ConnectAsync(foundIP, port);
                    if (await Task.WhenAny(connTask, Task.Delay(timeout)) == connTask && connTask.IsCompletedSuccessfully)
                    {
                        return sock;
                    }
                    else
                    {
                        sock.Close();
                        sock.Dispose();
                        return null;
                    }
                }
                catch (Exception)
                {

                    return null;
                }

            }
            return null;
        }

        public async Task PingAllIps(string subnetFilter, CancellationTokenSource cancellation = null)
        {
            // If a sweep is already running, waits up to ten seconds for it to end, releases the
            // semaphore at once and returns without sweeping, so concurrent callers share the
            // running sweep instead of starting another.
            if (!arpPingAllSemaphore.Wait(1))
            {
                if (arpPingAllSemaphore.Wait(10000))
                {
                    arpPingAllSemaphore.Release();
                }
                return;
            }
            try
            {
                ServicePointManager.DefaultConnectionLimit = 20;
                // Get the list of local IP addresses
                var localIPs = (PingSweepAddresses ?? Dns.GetHostEntry(Dns.GetHostName()).AddressList).Where(ip => ip.AddressFamily == AddressFamily.InterNetwork);
                if (!string.IsNullOrEmpty(subnetFilter))
                {
                    if (subnetFilter.Count(x => x == '.') == 3)
                    {
                        subnetFilter = subnetFilter.Substring(0, subnetFilter.LastIndexOf("."));
                    }
                    localIPs = localIPs.Where(ip => ip.ToString().StartsWith(subnetFilter));
                }
                var tasks = new List<Task>(pingParallel);
                foreach (var ip in localIPs.ToArray())
                {
                    var ipArr = ip.ToString().Remove(ip.ToString().LastIndexOf('.') + 1);
                    tasks.Clear();
                    for (byte i = 1; i < 255; i++)
                    {
                        // Cancellation returns in the middle of a sweep; the finally block still
                        // releases the semaphore.
                        if (cancellation != null && cancellation.IsCancellationRequested) return;
                        OnPingResult?.Invoke(this, new PrinterDiscoveryResult { IpAddress = ipArr + i.ToString(), MacAddress = "" });

                        try
                        {
                            tasks.Add(Ping(ipArr + i.ToString()));
                            // Pings run in batches of pingParallel; with the default of 10, the
                            // 254 hosts take 26 batches, the last one holding 4 and awaited after
                            // the loop.
                            if (tasks.Count == pingParallel)
                            {
                                await Task.WhenAll(tasks);
                                tasks.Clear();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    await Task.WhenAll(tasks);
                };
            }
            catch (Exception)
            {
            }
            finally
            {
                arpPingAllSemaphore.Release();
            }
        }

        private async Task<bool> Ping(string host)
        {
            using var ping = new Ping();
            // Waits at most 250 ms for a reply.
            var result = await ping.SendPingAsync(host, 250);
            OnPingResult?.Invoke(this, new PrinterDiscoveryResult { IpAddress = result.Address.ToString(), MacAddress = "", PingResult = result.Status == IPStatus.Success });
            return (result.Status == IPStatus.Success);
        }
    }
}

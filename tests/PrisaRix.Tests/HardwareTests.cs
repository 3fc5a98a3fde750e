/*
 * Tests for the printer hardware layer that run entirely over loopback sockets: raw TCP printing,
 * UDP discovery of Custom printers, SSDP search and stop, discarding stale UDP input, and opening
 * a TCP connection to a printer found by MAC through an ARP table file. Each test opens its own
 * listener or UDP socket, plays the printer's side of the exchange on it, and checks what the code
 * under test sends, receives or returns.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using PrisaRix.Hardware;
using PrisaRix.Hardware.Printer;
using PrisaRix.Hardware.Printer.DiscoveryServices;

namespace PrisaRix.Tests;

public class HardwareTests
{
    [Fact]
    public async Task PrintsRawBytesOverTcp()
    {
        // Port 0 lets the OS pick a free port, which the next lines read back so the printer can
        // be pointed at it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var printer = new XPrinterEthernetRaw(new TCPCommunicator("127.0.0.1", port));

        // PrintAsync can return before AcceptTcpClientAsync runs, because the started listener
        // queues the incoming connection and its bytes until accepted.
        Assert.Equal(PrintResult.OK, await printer.PrintAsync([0x1B, 0x40, 0x41, 0x0A], "application/octet-stream"));
        using var client = await listener.AcceptTcpClientAsync();
        var received = new byte[4];
        // The five-second WaitAsync makes a short or missing write fail the test instead of
        // hanging it.
        await client.GetStream().ReadExactlyAsync(received).AsTask().WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(new byte[] { 0x1B, 0x40, 0x41, 0x0A }, received);
        printer.Close();

        listener.Stop(); // nobody listens now: the result says so instead of throwing
        // Same port as before, now closed, so the connection is refused.
        var unreachable = new XPrinterEthernetRaw(new TCPCommunicator("127.0.0.1", port));
        Assert.NotEqual(PrintResult.OK, await unreachable.PrintAsync([0x0A], null));
    }

    [Fact]
    public async Task DiscoversCustomPrinter()
    {
        // Port 15000 is fixed because the discovery sends its query there; xUnit runs tests of one
        // class one after another, so the two tests binding it do not clash.
        using var printer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15000));
        // The reply task starts before SearchAsync so the answer arrives inside the 1000 ms search
        // window.
        var answer = Task.Run(async () =>
        {
            var query = await printer.ReceiveAsync();
            Assert.Equal("<CE><STSMOQ><0000>", Encoding.ASCII.GetString(query.Buffer));
            await printer.SendAsync(Encoding.ASCII.GetBytes("<CE><STSMOQ><00:11:62:AB:CD:EF>"), query.RemoteEndPoint);
        });
        using var discovery = new CustomPrinterDiscovery { BroadcastAddress = "127.0.0.1" };

        var found = Assert.Single(await discovery.SearchAsync(1000));
        await answer;
        // The IP comes from the reply's sender, and the colon-separated MAC in the reply comes
        // back with dashes.
        Assert.Equal(("127.0.0.1", "00-11-62-AB-CD-EF"), (found.IpAddress, found.MacAddress));
    }

    [Fact]
    public async Task CustomPrinterAnswersASecondSearch()
    {
        using var printer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15000));
        using var discovery = new CustomPrinterDiscovery { BroadcastAddress = "127.0.0.1" };
        Assert.Empty(await discovery.SearchAsync(300)); // the printer leaves the first query unanswered
        // The unanswered first query is consumed here, so the task below reads the query of the
        // second search and not the stale one.
        await printer.ReceiveAsync();
        var answer = Task.Run(async () =>
        {
            var query = await printer.ReceiveAsync();
            await printer.SendAsync(Encoding.ASCII.GetBytes("<CE><STSMOQ><00:11:62:AB:CD:EF>"), query.RemoteEndPoint);
        });

        Assert.Single(await discovery.SearchAsync(1000));
        await answer;
    }

    [Fact]
    public async Task SsdpKeepsDeviceReplies()
    {
        using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var answer = Task.Run(async () =>
        {
            var search = await device.ReceiveAsync();
            Assert.StartsWith("M-SEARCH * HTTP/1.1", Encoding.ASCII.GetString(search.Buffer));
            await device.SendAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nLOCATION: http://127.0.0.1/cgi/device.xml\r\n\r\n"), search.RemoteEndPoint);
        });
        // SearchTarget sends the M-SEARCH to the local socket instead of the SSDP multicast group.
        using var ssdp = new SSDP { SearchTarget = (IPEndPoint)device.Client.LocalEndPoint };

        await ssdp.StartDiscoveryAsync(500);
        await answer;
        // The expected text has the header name in lower case while the URL keeps its case.
        Assert.Contains(ssdp.Results, r => r.Contains("location: http://127.0.0.1/cgi/device.xml"));
    }

    [Fact]
    public async Task SsdpStopsRightAfterStart()
    {
        using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var ssdp = new SSDP { SearchTarget = (IPEndPoint)device.Client.LocalEndPoint };

        // No timeout is given, and StopAsync must still finish within five seconds right after
        // starting.
        await ssdp.StartDiscoveryAsync();
        await ssdp.StopAsync().WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task UdpDiscardDropsEveryStaleDatagram()
    {
        using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var communicator = new UDPCommunicator("127.0.0.1", ((IPEndPoint)device.Client.LocalEndPoint).Port);
        // This first write lets the device learn the communicator's source endpoint to reply to.
        await communicator.WriteAsync("?");
        var from = (await device.ReceiveAsync()).RemoteEndPoint;
        await device.SendAsync("old1"u8.ToArray(), from);
        await device.SendAsync("old2"u8.ToArray(), from);
        // The pause lets both old datagrams arrive before the discard, so both of them must be
        // dropped.
        await Task.Delay(200);

        await communicator.DiscardInBufferAsync();
        await device.SendAsync("new!"u8.ToArray(), from);
        // Only the datagram sent after the discard may come back.
        Assert.Equal("new!"u8.ToArray(), await communicator.WaitReadAsync(4, 2000));
    }

    [Fact]
    public async Task FindsPrinterByMacAfterPingSweep()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // ArpTablePath points the handler at a temp file in the Linux /proc/net/arp layout.
        var arpTable = Path.GetTempFileName();
        const string header = "IP address       HW type     Flags       HW address            Mask     Device\n";
        File.WriteAllText(arpTable, header); // the printer is not in the table until it answers a ping
        var pinged = new List<string>();
        // PingSweepAddresses limits the sweep, and the assertion below checks that every pinged
        // address starts with 127.0.0.
        var arp = new ArpHelper(new AndroidARPHandler { ArpTablePath = arpTable }) { PingSweepAddresses = [IPAddress.Loopback] };
        arp.OnPingResult += (_, e) =>
        {
            // The lock guards the list because ping results may be reported from several threads
            // at once.
            lock (pinged) pinged.Add(e.IpAddress);
            // The row written here has a lowercase, colon-separated MAC while the lookup uses
            // uppercase with dashes, so the match must ignore case and separator.
            if (e.PingResult && e.IpAddress == "127.0.0.1")
                File.WriteAllText(arpTable, header + "127.0.0.1        0x1         0x2         00:11:62:ab:cd:ef     *        lo\n");
        };

        using var communicator = await arp.CreateTCPCommunicatorAsync("00-11-62-AB-CD-EF", ((IPEndPoint)listener.LocalEndpoint).Port, 2000);
        Assert.NotNull(communicator);
        Assert.All(pinged, ip => Assert.StartsWith("127.0.0.", ip));
        // Accepting proves the returned communicator really connected to the listener's port.
        using var accepted = await listener.AcceptTcpClientAsync();
        listener.Stop();
        File.Delete(arpTable);
    }

    [Fact]
    public async Task NoCommunicatorWhenThePrinterRefuses()
    {
        // Starting and stopping the listener yields a free port on which nothing listens.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var arpTable = Path.GetTempFileName();
        // The MAC is already in the table, so the lookup succeeds and only the refused connection
        // makes the result null.
        File.WriteAllText(arpTable, "IP address       HW type     Flags       HW address            Mask     Device\n127.0.0.1        0x1         0x2         00:11:62:ab:cd:ef     *        lo\n");
        var arp = new ArpHelper(new AndroidARPHandler { ArpTablePath = arpTable }) { PingSweepAddresses = [IPAddress.Loopback] };

        Assert.Null(await arp.CreateTCPCommunicatorAsync("00-11-62-AB-CD-EF", port, 2000));
        File.Delete(arpTable);
    }
}

using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using FenteTia.Notifications;
using FenteTia.Notifications.Models;

namespace FenteTia.Tests;

public class NotificationsTests
{
    /// <summary>
    /// 36 ASCII characters, sent as the first bytes of the handshake.
    /// </summary>
    const string Key = "0f8fad5b-d9cb-469f-a165-70867728950e";

    static async Task<byte[]> ReadExactly(NetworkStream s, int count)
    {
        var buffer = new byte[count];
        using var cts = new CancellationTokenSource(5000);
        await s.ReadExactlyAsync(buffer, cts.Token);
        return buffer;
    }

    /// <summary>
    /// Each frame is a uint32 length, in the machine's byte order, followed by the concatenated
    /// parts.
    /// </summary>
    static Task Send(NetworkStream s, params byte[][] parts)
    {
        var payload = parts.SelectMany(p => p).ToArray();
        return s.WriteAsync(BitConverter.GetBytes((uint)payload.Length).Concat(payload).ToArray()).AsTask();
    }

    static async Task<(TcpClient, NetworkStream)> AcceptAndCheckHandshake(TcpListener listener, byte[] expected)
    {
        using var cts = new CancellationTokenSource(10000);
        var peer = await listener.AcceptTcpClientAsync(cts.Token);
        var stream = peer.GetStream();
        Assert.Equal(expected, await ReadExactly(stream, expected.Length));
        return (peer, stream);
    }

    [Fact]
    public async Task HandshakeFramesKeepAliveAndReconnect()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new FenleViaNotifications { Port = ((IPEndPoint)listener.LocalEndpoint).Port };
        var frames = new BlockingCollection<FenleViaNotifications.FenleViaNotificationReceivedEventArgs>();
        var waiterCalls = new BlockingCollection<CallWaiterNotification>();
        var states = new BlockingCollection<bool>();
        client.FenleViaNotificationReceived += (_, e) => frames.Add(e);
        client.OnCallWaiter += n => waiterCalls.Add(n);
        client.OnConnectionStateChange += online => states.Add(online);
        var types = new[] { NotifyTypes.TablesUpdates, NotifyTypes.NewMessage, NotifyTypes.Panta_Kitchen, NotifyTypes.QUEUED_ORDER_STATUS_CHANGE_RESPONSE, NotifyTypes.CALL_WAITER };
        // The key's 36 ASCII bytes, the station as Int32 little-endian, one byte per type.
        var handshake = Encoding.ASCII.GetBytes(Key).Concat(new byte[] { 7, 0, 0, 0, 5, 6, 15, 19, 20 }).ToArray();
        try
        {
            Assert.True(await client.Start("127.0.0.1", 7, Key, types));
            var (peer, s) = await AcceptAndCheckHandshake(listener, handshake);
            Assert.True(client.IsWorking);

            // Keep-alive: counted as data, never dispatched.
            var before = client.LastDataReceived;
            // The pause lets LastDataReceived move past the value taken before the keep-alive.
            await Task.Delay(20);
            await s.WriteAsync(new byte[] { 5, 5, 5, 5 });
            // A table's new state: Int32 table id at offset 6, state at offset 10.
            await Send(s, [5, (byte)NotificationMethod.Change], BitConverter.GetBytes(0), BitConverter.GetBytes(12), [4]);
            await Send(s, [6]);
            // Kitchen: action 1 (add), function 1 (whole order), Int32 order id.
            await Send(s, [15, 1, 1], BitConverter.GetBytes(77));
            var queued = JsonSerializer.SerializeToUtf8Bytes(new CustomerQueueNotification { OrderNo = "A12", Status = "Ready" });
            // Type 19 carries JSON with an Int32 length prefix, which is what ReadAsJsonPrefixed
            // reads.
            await Send(s, [19], BitConverter.GetBytes(queued.Length), queued);
            // Type 20 carries bare JSON. Besides the frame event it also raises OnCallWaiter.
            await Send(s, [20], JsonSerializer.SerializeToUtf8Bytes(new CallWaiterNotification { TableId = 3 }));

            var table = Take(frames);
            Assert.Equal((NotifyTypes.TablesUpdates, 11), (table.NotificationType, table.NotificationBuffer.Length));
            Assert.Equal((12, (byte)4), (BitConverter.ToInt32(table.NotificationBuffer, 6), table.NotificationBuffer[10]));
            Assert.True(client.LastDataReceived > before);
            Assert.Equal(NotifyTypes.NewMessage, Take(frames).NotificationType);
            var kitchen = Take(frames);
            Assert.Equal((NotifyTypes.Panta_Kitchen, (byte)1, (byte)1, 77), (kitchen.NotificationType, kitchen.NotificationBuffer[1], kitchen.NotificationBuffer[2], BitConverter.ToInt32(kitchen.NotificationBuffer, 3)));
            var queue = Take(frames);
            Assert.Equal(NotifyTypes.QUEUED_ORDER_STATUS_CHANGE_RESPONSE, queue.NotificationType);
            Assert.Equal("A12", new NotificationData(queue.NotificationBuffer).ReadAsJsonPrefixed<CustomerQueueNotification>().OrderNo);
            Assert.Equal(NotifyTypes.CALL_WAITER, Take(frames).NotificationType);
            Assert.True(waiterCalls.TryTake(out var call, 5000));
            Assert.Equal(3, call.TableId);

            // The server drops the link: the client reports offline, connects again and resends the handshake.
            peer.Dispose();
            (peer, s) = await AcceptAndCheckHandshake(listener, handshake);
            // Drain rather than Take, since more than one state change may be queued by now.
            Assert.Contains(false, Drain(states));
            await Send(s, [6]);
            Assert.Equal(NotifyTypes.NewMessage, Take(frames).NotificationType);

            // Four zero bytes count as a broken link too.
            await s.WriteAsync(new byte[4]);
            (peer, s) = await AcceptAndCheckHandshake(listener, handshake);
            await Send(s, [6]);
            Assert.Equal(NotifyTypes.NewMessage, Take(frames).NotificationType);
        }
        finally
        {
            client.Shutdown();
            listener.Stop();
        }
    }

    [Fact]
    public async Task DisposeDoesNotConnectAgain()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new FenleViaNotifications { Port = ((IPEndPoint)listener.LocalEndpoint).Port };
        try
        {
            Assert.True(await client.Start("127.0.0.1", 7, null, [NotifyTypes.NewMessage]));
            // Accepting first ensures the client is connected before Dispose.
            using var peer = await listener.AcceptTcpClientAsync();
            client.Dispose();
            // No new connection within 2 seconds after Dispose makes the accept cancel.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => listener.AcceptTcpClientAsync(new CancellationTokenSource(2000).Token).AsTask());
        }
        finally
        {
            listener.Stop();
        }
    }

    static T Take<T>(BlockingCollection<T> items)
    {
        Assert.True(items.TryTake(out var item, 5000), "nothing received");
        return item;
    }

    /// <summary>
    /// Takes only what is already queued and never blocks.
    /// </summary>
    static List<T> Drain<T>(BlockingCollection<T> items)
    {
        var all = new List<T>();
        while (items.TryTake(out var item)) all.Add(item);
        return all;
    }
}

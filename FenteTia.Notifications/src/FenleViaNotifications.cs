/*
 * Keeps a TCP connection to a notification server and turns its byte stream into events. Start
 * connects with a 3-second timeout and sends an optional tenant key, the 4-byte station number and
 * one byte per watched type, then runs watchInput on a long-running task. watchInput reads a
 * 4-byte length header, skips ENQ keep-alives and zero lengths, reads the payload and raises the
 * general event plus a typed one where a handler exists. When a read fails, handleReadError and
 * TestLive lead to waitReconnect, which calls Start in a loop with a growing delay; isReconnecting
 * and waitReconnectionTask are shared across these paths.
 */
using FenteTia.Notifications.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace FenteTia.Notifications {

    public class FenleViaNotifications : IDisposable {

        /// <summary>
        /// A length header made of four ENQ bytes is treated as a keep-alive and skipped.
        /// </summary>
        private const byte ENQ = 0x05;

        private const int EXITCODE = 11;


        /// <summary>
        /// A new TcpClient replaces this on every Start; TestLive treats null, or a null Client, as
        /// no connection.
        /// </summary>
        public TcpClient sockChanges;

        /// <summary>
        /// The server's notifications port; tests and local runs may point it elsewhere.
        /// </summary>
        public int Port { get; set; } = 1050;

        #region IsWorking

        //Monitor
        private Task watchTask;

        private string serverName;
        private int IdStation;
        private string tenantKey;

        private bool _isWorking = false;

        private IEnumerable<NotifyTypes> _watch_notifications;

        public bool IsWorking {
            get {
                return _isWorking;
            }
        }

        //Shutdown and removes the Connection
        public void Shutdown() {
            // Clearing the flag first stops the watchInput loop at its next check and makes
            // handleReadError return at once, so a deliberate shutdown does not trigger a
            // reconnect.
            _isWorking = false;
            SocketStream?.Dispose();
            sockChanges.Dispose();
        }

        //Shutdown and remove the connection and wait for reconnection
        public async Task ReConnect() {
            Shutdown();
            await waitReconnect();
        }

        //Shutdown and change server
        public async Task ChangeServer(string serverIp, int stationNumber, string tenantKey) {
            // The new target is stored in the fields that the reconnect loop passes to Start on
            // each attempt, so a running loop picks it up; Start is called directly only when no
            // reconnect is in progress.
            var isReconnectingBefore = isReconnecting;
            serverName = serverIp;
            IdStation = stationNumber;
            this.tenantKey = tenantKey;
            if ((!isReconnectingBefore && !isReconnecting)) {
                await Start(serverIp, stationNumber, tenantKey, _watch_notifications);
            }
        }

        #endregion IsWorking

        #region  Connection testing

        public async Task TestLive(bool checkReadWrite) {
            try {
                // If a reconnect is already running, control falls through to Poll on the missing
                // socket, and the exception that follows only raises the offline event.
                if (sockChanges == null || sockChanges.Client == null) {
                    if (!isReconnecting) {
                        await waitReconnect();
                        return;
                    }
                }
                bool localCheck;
                if (checkReadWrite) {
                    // Polls with a 200000-microsecond (0.2 s) timeout. A true result counts as
                    // alive and a false one disposes the stream and starts a reconnect.
                    localCheck = sockChanges.Client.Poll(200000, SelectMode.SelectWrite);
                }
                else {
                    localCheck = sockChanges.Client.Poll(200000, SelectMode.SelectError);
                }

                if (localCheck) {
                    LastDataReceived = DateTime.Now;
                    OnConnectionStateChange?.Invoke(true);
                } else {
                    OnConnectionStateChange?.Invoke(false);
                    DisposeCurrentsocket();
                    await waitReconnect();

                }
            }
            catch (Exception) {
                OnConnectionStateChange?.Invoke(false);
            }
        }

        /// <summary>
        /// Disposes only the stream; the TcpClient stays until the next Start replaces it.
        /// </summary>
        private void DisposeCurrentsocket() {
            try {
                SocketStream?.Dispose();
            }
            catch (Exception) { };
        }

        #endregion  Connection testing

        #region Open Port on Wanted Server

        public async Task<bool> Start(string server, int Idstation, string tenantKey, IEnumerable<NotifyTypes> watch_notifications) {
            try {
                if (IsWorking) {
                    // The old connection is closed and given 300 ms before a new one is opened.
                    Shutdown();
                    await Task.Delay(300);
                }
                _watch_notifications = watch_notifications;
                serverName = server;
                IdStation = Idstation;
                this.tenantKey = tenantKey;
                sockChanges = new TcpClient();
                var connectTask = sockChanges.ConnectAsync(server, Port);
                var timeoutTask = Task.Delay(3_000);
                // On a timeout the client is disposed and false is returned, which makes
                // waitReconnect retry.
                if ((await Task.WhenAny(connectTask, timeoutTask)) == timeoutTask) {
                    sockChanges.Dispose();
                    return false;
                }
                SocketStream = sockChanges.GetStream();
                if (!string.IsNullOrEmpty(tenantKey)) {
                    // Writes exactly 36 bytes of the ASCII key. A key shorter than that makes
                    // WriteAsync throw, which the catch turns into false, and a longer key is cut
                    // to 36 bytes.
                    await SocketStream.WriteAsync(Encoding.ASCII.GetBytes(tenantKey), 0, 36);
                }
                // The station number is sent in machine byte order; for example, station 3 on a
                // little-endian machine is sent as 03 00 00 00.
                await SocketStream.WriteAsync(BitConverter.GetBytes(IdStation), 0, 4);

                foreach (var notifyType in watch_notifications) {
                    SocketStream.WriteByte((byte)notifyType);
                }

                await SocketStream.FlushAsync();

                OnConnectionStateChange?.Invoke(true);

                // Set before the watch task starts, because watchInput loops only while this is
                // true.
                _isWorking = true;

                // LongRunning gives watchInput its own thread, since it blocks on synchronous
                // reads.
                watchTask = Task.Factory.StartNew(watchInput, TaskCreationOptions.LongRunning);

                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Does the same as Shutdown, but also tolerates a client that was never created.
        /// </summary>
        public void Dispose() {
            _isWorking = false;
            SocketStream?.Dispose();
            sockChanges?.Dispose();
        }
        #endregion

        public event FenleViaNotificationReceivedEventHandler FenleViaNotificationReceived;

        public event ServerNotificationStateChangeEventHandler OnConnectionStateChange;

        public event OnCallWaiterHandler OnCallWaiter;

        private void watchInput() {
            try {
                while (_isWorking) {
                    try {
                        var buffer = readBytes(4);
                        // A null result (read exception), an empty one (stream closed) or four
                        // zero bytes counts as a broken connection; the loop ends after handing
                        // off to handleReadError.
                        if (buffer == null || buffer.Length == 0 || buffer.Length == 4 && buffer.All(x => x == 0)) {
                            handleReadError();
                            break;
                        } else {
                            LastDataReceived = DateTime.Now;
                            //Ignore the ENQ signal from the server
                            if (buffer.All(x => x == ENQ)) {
                                continue;
                            }
                            // The header is read in machine byte order; for example, 10 00 00 00
                            // on a little-endian machine means a 16-byte payload.
                            var notifyDataLength = BitConverter.ToUInt32(buffer.ToArray(), 0);
                            if (notifyDataLength == 0) {
                                continue;
                            }
                            //Read the data and put it to buffer
                            buffer = readBytes(notifyDataLength);
                            // The first payload byte is the type, and a type of 0 is dropped.
                            int notificationTypeByte = buffer[0];
                            if (notificationTypeByte > 0) {
                                // Raised on the reading thread, so the next header is read only
                                // after every handler returns.
                                FenleViaNotificationReceived?.Invoke(this, new FenleViaNotificationReceivedEventArgs { NotificationType = (NotifyTypes)notificationTypeByte, NotificationBuffer = buffer });
                                // The typed event runs on a separate task and gets the same buffer
                                // array.
                                _ = Task.Factory.StartNew(() => { RaiseTypedEvent((NotifyTypes)notificationTypeByte, buffer); });
                            }
                        }
                    }
                    catch (Exception) {
                    }
                }
            }
            catch (Exception) {

            }
        }

        /// <summary>
        /// Only CALL_WAITER has a typed event: the type byte is skipped and the rest is read as
        /// JSON. Other types do nothing here.
        /// </summary>
        private void RaiseTypedEvent(NotifyTypes notifyTypes, byte[] buffer) {
            switch (notifyTypes) {
                case NotifyTypes.CALL_WAITER: {
                        using var stream = new System.IO.MemoryStream(buffer, 1, buffer.Length - 1);
                        var notification = System.Text.Json.JsonSerializer.Deserialize<CallWaiterNotification>(stream);
                        OnCallWaiter?.Invoke(notification);
                        break;
                    }
            }
        }


        #region NetworkConnection

        //reads RAW data from the network stream for the specified length
        //the buffer grows as data arrives, so only received bytes take up memory
        private byte[] readBytes(uint bytes) {
            try {
                // The buffer starts at no more than 81920 bytes and doubles whenever it fills,
                // capped at the requested size. For 200000 bytes it grows from 81920 to 163840 to
                // 200000.
                byte[] RecieveBuffer = new byte[Math.Min(bytes, 81920u)];
                //Recieve RAW DATA
                int offset = 0;
                while (offset < bytes) {
                    if (offset == RecieveBuffer.Length) {
                        // For a length beyond the int range, the checked cast throws once the
                        // buffer outgrows it, and the catch returns null.
                        Array.Resize(ref RecieveBuffer, checked((int)Math.Min(bytes, (long)RecieveBuffer.Length * 2)));
                    }
                    int read = SocketStream.Read(RecieveBuffer, offset, RecieveBuffer.Length - offset);
                    if (read == 0) {
                        // If the stream ends early, the array shrinks to the bytes received, so
                        // callers can get fewer bytes than they asked for.
                        Array.Resize(ref RecieveBuffer, offset);
                        break;
                    }
                    offset += read;
                }
                //Return Raw data as BYTE array
                return RecieveBuffer;
            }
            catch (Exception) {
                return null;
            }
        }

        // Handles a read error on the notification stream
        private async void handleReadError() {
            try {
                if (!_isWorking) {
                    return;
                }
                await TestLive(false);
            }
            catch (Exception) {
                OnConnectionStateChange?.Invoke(false);
                // Waits 5 seconds before starting the reconnect loop.
                await Task.Delay(5_000);
                await waitReconnect();
            }
        }

        /// <summary>
        /// Updated on each header received and on each successful TestLive probe.
        /// </summary>
        public DateTime LastDataReceived = DateTime.Now;

        /// <summary>
        /// Set true when waitReconnect starts, and set false only after a Start in the retry loop
        /// succeeds.
        /// </summary>
        private bool isReconnecting;

        #endregion NetworkConnection

        #region public events

        public delegate void FenleViaNotificationReceivedEventHandler(object sender, FenleViaNotificationReceivedEventArgs data);

        public delegate void ServerNotificationStateChangeEventHandler(bool Online);

        public delegate void OnCallWaiterHandler(CallWaiterNotification args);

        public class FenleViaNotificationReceivedEventArgs : EventArgs {
            public NotifyTypes NotificationType { get; set; }
            /// <summary>
            /// The whole payload, with the type byte still at index 0.
            /// </summary>
            public byte[] NotificationBuffer { get; set; }
        }

        #endregion public events

        private Task waitReconnectionTask;
        private NetworkStream SocketStream;

        /// <summary>
        /// Starts a new retry loop only when none is pending. StartNew with an async lambda returns
        /// a Task of a Task, and awaiting it stores the inner task, so the caller resumes at the
        /// lambda's first await rather than when the reconnect finishes.
        /// </summary>
        private async Task waitReconnect() {
            isReconnecting = true;
            if (waitReconnectionTask == null || waitReconnectionTask.IsCompleted) {
                OnConnectionStateChange?.Invoke(false);
                waitReconnectionTask = await Task.Factory.StartNew(async () => {
                    // The wait starts at 5 s and grows by 1 s after each failed attempt until it
                    // reaches 60 s: 5, 6, …, 60.
                    int delay = 5_000;
                    bool res;
                    do {
                        res = await Start(serverName, IdStation, tenantKey, _watch_notifications);
                        if (!res) {
                            await Task.Delay(delay);
                            if (delay < 60_000) {
                                delay += 1_000;
                            }
                        }
                    } while (!res);
                    isReconnecting = false;
                });
            }
        }
    }
}

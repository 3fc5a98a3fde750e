/*
 * Defines the transport contract that communicators implement: start with a timeout, write bytes,
 * strings or chars, read or wait for bytes, discard pending input and close. Write methods report
 * success as a bool rather than throwing. A static factory field lets a serial implementation be
 * plugged in from outside this interface.
 */
using PrisaRix.Hardware.Logging;

namespace PrisaRix.Hardware
{
    public interface ICommunicator : IDisposable
    {
        Task<bool> StartAsync(int timeout);
        void Close();
        Task<bool> WriteAsync(byte[] buff, int offset, int count);
        Task<bool> WriteAsync(byte[] buff);
        Task<bool> WriteAsync(string text);
        Task<bool> WriteAsync(char[] buff, int offset, int count);
        Task FlushAsync();
        Task<int> ReadAsync(byte[] buff, int offset, int count);
        Task<byte[]> WaitReadAsync(int count, int timeout);
        Task<bool> WaitReadAsync(byte[] buff, int bufferIndex, int count, CancellationToken cancellationToken);
        Task<byte[]> WaitReadForByteAsync(byte b, int timeout);
        Task<int> ReadByteAsync();
        int ReadChar();
        string ReadExisting();
        string ReadLine();
        int BytesToRead { get; }
        Task DiscardInBufferAsync();
        int WriteTimeout { get; set; }
        bool MultiReadBytes { get; set; }
        string[] GetSettings();
        bool IsOpen { get; }
        ILogger Logger { get; set; }
        Stream GetOutputStream();
    }

    public static class SerialCommunicatorFactory
    {
        /// <summary>
        /// Holds null until some code assigns a creator; invoking it before that throws
        /// NullReferenceException.
        /// </summary>
        public static Func<SerialPortParams, ICommunicator> Create = null;
    }
}

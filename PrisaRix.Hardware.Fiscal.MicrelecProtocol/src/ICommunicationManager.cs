/*
 * Channel a Micrelec-protocol driver uses: open it, send RequestFrames and await ReplyFrames, with
 * or without a timeout, and read the two status bytes.
 */
using System;
using System.Threading.Tasks;
using PrisaRix.Hardware.Logging;
namespace PrisaRix.Hardware.Fiscal.MicrelecProtocol;
    /// <summary>
    /// The request/reply exchange a Micrelec-family printer driver talks through.
    /// </summary>
    public interface ICommunicationManager : IDisposable
    {
        int? BusyErrorCode { get; set; }
        Status1 Status1 { get; }
        Status2 Status2 { get; }
        ILogger Logger { get; set; }
        Task<ReplyFrame> SendRequestAsync(RequestFrame requestFrame);
        Task<ReplyFrame> SendRequestAsync(RequestFrame requestFrame, int timeout);
        /// <summary>
        /// The bool tells whether opening succeeded; IsOpen checks the state later.
        /// </summary>
        Task<bool> OpenAsync();
        void Close();
        bool IsOpen();
    }

/*
 * Base for printers that send an already built byte buffer through an ICommunicator. PrintAsync
 * opens the link if needed, writes and flushes between two overridable hooks, and returns the
 * result of HasErrorResult. Close and Dispose both close and dispose the communicator.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PrisaRix.Hardware.Printer
{
	/// <summary>
	/// 热敏打印机实例
	/// </summary>
	public abstract class RawPrinterBase : IPrinter
	{
        protected ICommunicator communicator;
        public virtual bool SupportsGraphics => false;
        public virtual bool SupportsQueryStatus => false;

        public RawPrinterBase(ICommunicator communicator) 
		{ 
			this.communicator = communicator;
		}

        protected virtual Task OnBeginWriteAsync() => Task.CompletedTask;

        protected virtual Task OnEndWriteAsync() => Task.CompletedTask;

        /// <summary>
        /// By default every completed write reports Succeeded.
        /// </summary>
        protected virtual PrintResult HasErrorResult() => PrintResult.Succeeded;

        public virtual async Task<PrintResult> PrintAsync(byte[] buffer, string mimeType)
        {
            try
            {
                if (!communicator.IsOpen)
                {
                    // IsOpen is checked again after this call, so a start that leaves the link
                    // closed returns PrintNotConnected instead of writing.
                    await communicator.StartAsync(3000);
                }

                if (communicator.IsOpen)
                {
                    await OnBeginWriteAsync();
                    await communicator.WriteAsync(buffer);
                    await communicator.FlushAsync();    
                    await OnEndWriteAsync();
                    
                    return HasErrorResult();
                }

                return PrintResult.PrintNotConnected;
            }
            catch (Exception e)
            {
                // Any exception from starting, the hooks, writing or flushing is returned as
                // PrintResult.Exception rather than propagating.
                return PrintResult.Exception;
            }
        }

        public virtual Task<PrintResult> QueryStatusAsync(System.Threading.CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        public void Close()
        {
            communicator?.Close();
            communicator?.Dispose();
        }
    }
}

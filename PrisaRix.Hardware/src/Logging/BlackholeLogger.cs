/*
 * Implements ILogger with every method empty, so all log calls are discarded; UDPCommunicator uses
 * it as its default when no logger is passed in.
 */
namespace PrisaRix.Hardware.Logging
{
    public class BlackholeLogger : ILogger
    {
        public void LogBufferedEvent(string text, LogType logType, LogDirection direction)
        {
            
        }

        public void LogBufferedHeader(LogType logType, LogDirection direction)
        {
            
        }

        public void LogCloseBuffer()
        {
            
        }

        public void LogEvent(string text, LogType logType, LogDirection direction)
        {
            
        }

        public void LogEvent(byte[] buff, LogType logType, LogDirection direction)
        {
            
        }
    }
}

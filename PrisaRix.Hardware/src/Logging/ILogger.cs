/*
 * Defines the logging contract shared by the console, file and empty loggers, plus two enums whose
 * later members are aliases: Error equals Err, In equals Receive, Out and Output equal Send, and
 * Info equals Inter.
 */
namespace PrisaRix.Hardware.Logging
{
    public interface ILogger
    {
        void LogEvent(string text, LogType logType, LogDirection direction);

        void LogEvent(byte[] buff, LogType logType, LogDirection direction);

        void LogBufferedEvent(string text, LogType logType, LogDirection direction);

        void LogBufferedHeader(LogType logType, LogDirection direction);

        void LogCloseBuffer();
    }

    public enum LogType
    {
        Info,
        Err,
        Low,
        Protocol,
        Error = Err
    }

    public enum LogDirection
    {
        Send,
        Receive,
        Inter,
        In = Receive,
        Out = Send,
        Output = Send,
        Info = Inter
    }
}

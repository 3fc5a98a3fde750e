/*
 * Appends log entries to a text file that stays open for the logger's lifetime and is released by
 * Dispose. Send and receive entries get a marker line with a timestamp before the text; other
 * directions write the text alone. Buffered methods write a header and text pieces without line
 * breaks until the close call ends the line. The logType argument plays no part in any output.
 */
using System;
using System.IO;

namespace PrisaRix.Hardware.Logging
{
    public class FileLogger : ILogger, IDisposable
    {
        private StreamWriter stream;
        public FileLogger(string path)
        {
            // The true argument opens in append mode, so earlier log content is kept; AutoFlush
            // pushes every write to the file at once.
            stream = new StreamWriter(path, true);
            stream.AutoFlush = true;

        }

        public void LogEvent(string text, LogType logType, LogDirection direction)
        {
            if (direction == LogDirection.Receive)
            {
                stream.WriteLine(Environment.NewLine + "RECEIVE  <===" + DateTime.Now.ToString("ddMM hh:mm:ss.ffff ") + Environment.NewLine + text);
            }
            else if (direction == LogDirection.Send)
            {
                stream.WriteLine(Environment.NewLine + "SEND ===>" + DateTime.Now.ToString("ddMM hh:mm:ss.ffff ") + Environment.NewLine + text);
            }
            else
            {
                // Inter entries carry no timestamp or marker.
                stream.WriteLine(text);
            }
        }

        public void LogBufferedEvent(string text, LogType logType, LogDirection direction)
        {
            stream.Write(text);
        }

        public void Dispose()
        {
            stream?.Dispose();
        }

        public void LogEvent(byte[] buff, LogType logType, LogDirection direction)
        {
            LogEvent(BitConverter.ToString(buff).Replace("-", " "), logType, direction);
        }

        public void LogBufferedHeader(LogType logType, LogDirection direction)
        {
            // Unlike the console version, no ": " separator follows the padded direction name.
            stream.Write(DateTime.Now.ToString("ddMM hh:mm:ss.ffff ") + Enum.GetName(typeof(LogDirection), direction)?.PadRight(7, ' '));
        }

        public void LogCloseBuffer()
        {
            stream.Write(Environment.NewLine);
            stream.Flush();
        }
    }
}

/*
 * Writes log entries to the console, colouring error entries red and resetting the colour for
 * every other type. Single entries get a timestamp and direction prefix and end their line.
 * Buffered output is built from a header, any number of text pieces written without line breaks,
 * and a close call that ends the line. Byte arrays are logged as hex text through the string
 * overload.
 */
using System;

namespace PrisaRix.Hardware.Logging
{
    public class ConsoleLogger : ILogger
    {
        public void LogEvent(string text, LogType logType, LogDirection direction)
        {
            if (logType == LogType.Err)
            {
                Console.ForegroundColor = ConsoleColor.Red;
            }
            else
            {
                Console.ResetColor();
            }
            // The prefix is day and month, then a 12-hour clock time with four fractional digits,
            // then the direction name padded to seven characters so the colons line up, e.g. "Send
            // : ".
            Console.WriteLine(DateTime.Now.ToString("ddMM hh:mm:ss.ffff ") + Enum.GetName(typeof(LogDirection), direction).PadRight(7, ' ') + ": " + text);

            // The colour is reset here only after errors, because the non-error path already reset
            // it before writing.
            if (logType == LogType.Err)
                Console.ResetColor();
        }

        public void LogBufferedEvent(string text, LogType logType, LogDirection direction)
        {
            if (logType == LogType.Err)
            {
                Console.ForegroundColor = ConsoleColor.Red;
            }
            else
            {
                Console.ResetColor();
            }
            Console.Write(text);

            if (logType == LogType.Err)
                Console.ResetColor();
        }

        public void LogBufferedHeader(LogType logType, LogDirection direction)
        {
            if (logType == LogType.Err)
            {
                Console.ForegroundColor = ConsoleColor.Red;
            }
            else
            {
                Console.ResetColor();
            }
            Console.Write(DateTime.Now.ToString("ddMM hh:mm:ss.ffff ") + Enum.GetName(typeof(LogDirection), direction).PadRight(7, ' ') + ": ");

            if (logType == LogType.Err)
                Console.ResetColor();
        }

        public void LogCloseBuffer()
        {
            // WriteLine of NewLine emits two line breaks: one ends the buffered line and one
            // leaves a blank line.
            Console.WriteLine(Environment.NewLine);
        }

        public void LogEvent(byte[] buff, LogType logType, LogDirection direction)
        {
            // Bytes become space-separated hex pairs, e.g. {0x05, 0x06} is logged as "05 06".
            LogEvent(BitConverter.ToString(buff).Replace("-", " "), logType, direction);
        }
    }
}

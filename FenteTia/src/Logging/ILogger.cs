/*
 * Defines one logging contract with six severity levels, each taking either an exception with a
 * message or a message with format parameters. LogManager exposes a single static, settable
 * ILogger that callers share; it stays null until some code assigns it.
 */
using System;

namespace FenteTia.Logging
{
    public interface ILogger
    {
        void LogCritical(Exception exception, string message);
        void LogInformation(Exception exception, string message);
        void LogDebug(Exception exception, string message);
        void LogError(Exception exception, string message);
        void LogTrace(Exception exception, string message);
        void LogWarning(Exception exception, string message);

        void LogCritical(string message, params object[] parameters);
        void LogInformation(string message, params object[] parameters);
        void LogDebug(string message, params object[] parameters);
        void LogError(string message, params object[] parameters);
        void LogTrace(string message, params object[] parameters);
        void LogWarning(string message, params object[] parameters);
    }

    public static class LogManager
    {
        public static ILogger Logger;
    }
}

/*
 * Appends error entries to a log file in local application data and reads or deletes it. Each
 * entry is one line: a timestamp in the current culture's general format, a bar, then the
 * exception text, or "MX|" and the message for plain strings.
 */
using System;

namespace LanvaVel.Services
{
    class FileLogger
    {
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrisaRix", "KalypsoX", "error.log");

        public void LogError(Exception exception)
        {
            // File errors, such as a missing folder, are swallowed so logging never throws to the
            // caller.
            try
            {
                File.AppendAllText(path, DateTime.Now.ToString("G") + "|" + exception.ToString() + "\r\n");
            }
            catch (Exception e)
            {
                //we can't do much at this point....
            }
        }

        public void LogError(string err) 
        {
            try
            {
                File.AppendAllText(path, DateTime.Now.ToString("G") + "|MX|" + err + "\r\n");
            }
            catch (Exception e)
            {
                //we can't do much at this point....
            }
        }

        public string GetLog()
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception e)
            {
                // An unreadable or missing log reads as empty.
                return string.Empty;
            }
        }

        public void ClearLog()
        {
            // Exceptions from this delete are not caught and reach the caller.
            File.Delete(path);
        }
    }
}

/*
 * Runs the system arp -a command, reads all of its output and turns each IPv4 address followed by
 * a hardware address into a discovery result.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PrisaRix.Hardware
{
    public class Win32ARPHandler : IARPHandler
    {
        public async Task<List<PrinterDiscoveryResult>> ExecuteARP()
        {
            List<PrinterDiscoveryResult> printers = new List<PrinterDiscoveryResult>();
            Process pProcess = new()
            {
                StartInfo =
                {
                    FileName = "arp",
                    Arguments = "-a ",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            pProcess.Start();
            string cmdOutput = await pProcess.StandardOutput.ReadToEndAsync();
            // Matches four groups of one to three digits with optional dots, optional whitespace,
            // then six two-character hex pairs with optional dashes, ignoring case; each match
            // becomes one result with both values kept as matched.
            string pattern = "(?<ip>([0-9]{1,3}\\.?){4})\\s*(?<mac>([a-f0-9]{2}-?){6})";

            foreach (Match m in Regex.Matches(cmdOutput, pattern, RegexOptions.IgnoreCase))
            {
                printers.Add(new PrinterDiscoveryResult() { MacAddress = m.Groups["mac"].Value, IpAddress = m.Groups["ip"].Value });
            }
            return printers;
        }
    }
}

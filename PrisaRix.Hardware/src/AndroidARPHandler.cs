/*
 * Reads the kernel ARP table as a text file and turns each resolved row into a discovery result
 * holding its IPv4 address and its hardware address, rewritten with dashes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PrisaRix.Hardware
{
    public class AndroidARPHandler : IARPHandler
    {
        /// <summary>
        /// The kernel ARP table file, in the /proc/net/arp layout.
        /// </summary>
        public string ArpTablePath { get; set; } = "/proc/net/arp";

        public async Task<List<PrinterDiscoveryResult>> ExecuteARP()
        {
            List<PrinterDiscoveryResult> result = new List<PrinterDiscoveryResult>();
            using (var file = new StreamReader(ArpTablePath))
            {
                // Discards the header row before the data rows are parsed.
                await file.ReadLineAsync();
                string line;
                while ((line = await file.ReadLineAsync()) != null)
                {
                    PrinterDiscoveryResult item = new PrinterDiscoveryResult();
                    item.IpAddress = line.Substring(0, line.IndexOf(" "));
                    // Relies on the fixed-width layout in which the hardware address column starts
                    // at character 41 and ends at the next space; e.g. a row whose column reads
                    // aa:bb:cc:dd:ee:ff yields aa-bb-cc-dd-ee-ff after the replace below.
                    item.MacAddress = line.Substring(41, line.IndexOf(" ", 41) - 41);
                    // Rows with an all-zero hardware address are left out of the result.
                    if (item.MacAddress == "00:00:00:00:00:00") continue;
                    // Dashes give the same separator that the Windows arp output uses, so
                    // ArpHelper compares one form across both handlers.
                    item.MacAddress = item.MacAddress.Replace(":", "-");
                    result.Add(item);
                }
            }
            return result;
        }
    }
}

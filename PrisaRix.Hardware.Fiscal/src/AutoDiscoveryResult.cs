/*
 * Plain data holder of five settable strings describing one device found by discovery, including
 * its connection type, IDs and a friendly name.
 */
namespace PrisaRix.Hardware.Fiscal
{
    public class AutoDiscoveryResult
    {
        public string ConnectionType { get; set; }

        public string ConnectionId { get; set; }

        public string HardwareId { get; set; }

        public string FiscalId { get; set; }

        public string FriendlyName { get; set; }
    }
}

using System;

namespace FenteTia.Discovery
{
    /// <summary>
    /// A server found on the network: its name and the address it answered from. A server chosen
    /// by name is looked up again once IpExpiresAt has passed.
    /// </summary>
    public class ServerInfo
    {
        public string Name { get; set; }
        public string Ip { get; set; }
        public DateTime IpExpiresAt { get; set; }
    }
}

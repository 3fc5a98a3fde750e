namespace LanvaVel.Models
{
    /// <summary>
    /// The Wi-Fi network the device is on: its name and the device's address in it.
    /// </summary>
    public class WifiNetworkInfo
    {
        public string SSID { get; set; }

        public string IP { get; set; }
    }
}

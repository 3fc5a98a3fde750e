namespace LanvaVel.Models
{
    /// <summary>
    /// The station (till) this device works as; its number is the station setting.
    /// </summary>
    public class Station
    {
        public int stationid { get; set; }
    }
}

/*
 * An extra category's id, description and a flag marking it required.
 */
namespace LanvaVel.Models.Kiosk
{
    public class KioskExtraCategory
    {
        public int Id { get; set; }
        public string Descr { get; set; }
        public bool Required { get; set; }
    }
}

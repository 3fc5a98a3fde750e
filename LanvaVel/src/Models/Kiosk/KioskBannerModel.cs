/*
 * A kiosk banner holding a single field, the URL of its image.
 */
namespace LanvaVel.Models.Kiosk
{
    public class KioskBannerModel
    {
        public string ImageUrl { get; set; }
    }
}

/*
 * Extends LogarModel with delivery details: location, contact, address, courier, leave and return
 * times, area and external provider data.
 */
using System;

namespace FenteTia.Models.Delivery
{
    public class DeliveryModel : LogarModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string Flat { get; set; }
        public string ExtraInfo { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public DateTime DateLeave { get; set; }
        public DateTime DateReturn { get; set; }
        public DateTime ExecuteTime { get; set; }
        public string PostalCode { get; set; }
        public string DIANOMEASName { get; set; }
        public int IdDianomea { get; set; }

        public bool HasAllItemsAPODIKSI { get; set; }

        public string Area { get; set; }
        public int TownAreaId { get; set; }
        public int ServicingYpokat { get; set; }
        public bool IsPickup { get; set; }
        public bool Paid { get; set; }
        /// <summary>
        /// Joins LastName and Name with one space; a null part becomes empty, so a null Name leaves
        /// a trailing space.
        /// </summary>
        public string FullName => LastName + " " + Name;
        /// <summary>
        /// A default DateTime has zero ticks, so OnWay stays false until DateLeave is set to any
        /// real time.
        /// </summary>
        public bool OnWay => DateLeave.Ticks > 0;

        public string Koudouni { get; set; }
        public ExternalProviders? ExternalProvider { get; set; }
        public string ExternalOrderNum { get; set; }
    }

    /// <summary>
    /// Call states in order from ringing to answered to hung up, valued 0 to 2.
    /// </summary>
    public enum PhoneCallState
    {
        Ringing, Answer, HangOff
    }
}

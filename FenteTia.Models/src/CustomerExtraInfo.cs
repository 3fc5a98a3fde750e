/*
 * An address and contact record with town, area, coordinates and door details, much like the
 * address fields in Customer.
 */
namespace FenteTia.Models
{
    public class CustomerExtraInfo
    {
        public int Id
        {
            get;
            set;
        }
        public string perig
        {
            get;
            set;
        }
        public string address
        {
            get;
            set;
        }
        public string town
        {
            get;
            set;
        }
        public string tk
        {
            get;
            set;
        }
        public string phone1
        {
            get;
            set;
        }
        public string fax
        {
            get;
            set;
        }
        public string sxolia_extra
        {
            get;
            set;
        }
        public string AddressArea
        {
            get;
            set;
        }
        /// <summary>
        /// Lat and Lng are 0 when unset; nothing here checks their range.
        /// </summary>
        public double Lat
        {
            get;
            set;
        }
        public double Lng
        {
            get;
            set;
        }
        /// <summary>
        /// An int here, whereas Customer.ServicingYpokat is a short, so copying a value from this
        /// class into Customer needs an explicit cast.
        /// </summary>
        public int ServicingYpokat
        {
            get;
            set;
        }
        public int TownId
        {
            get;
            set;
        }
        public int TownAreaId
        {
            get;
            set;
        }
        public bool isExtra
        {
            get;
            set;
        }
        
        public string Flat
        {
            get;
            set;
        }

        public string Koudouni
        {
            get;
            set;
        }
        /// <summary>
        /// A string here, while ExternalOrder.ExternalAddress.StreetNo is a short; a value such as
        /// "12A" fits only this one.
        /// </summary>
        public string StreetNo
        {
            get;
            set;
        }
    }
}

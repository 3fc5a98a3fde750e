namespace FenteTia.Models
{
    public class FLATS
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
        /// <summary>
        /// Order is a short, so values beyond 32767 cannot be stored.
        /// </summary>
        public short Order
        {
            get;
            set;
        }
        public int Timokatid
        {
            get;
            set;
        }
        /// <summary>
        /// The company the floor belongs to (sales per table are asked for by floor and company).
        /// </summary>
        public int CompanyID
        {
            get;
            set;
        }
    }
}

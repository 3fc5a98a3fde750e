/*
 * A country with its display name and ISO code; nothing here checks the code's format.
 */
namespace FenteTia.Models
{
    public class Country
    {
        public int Id
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string IsoCode
        {
            get;
            set;
        }
    }
}

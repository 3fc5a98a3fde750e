/*
 * A reason for rejecting an external order, as an id and a description.
 */
namespace FenteTia.Models
{
    public class ExternalOrderRejectReason
    {
        public int Id
        {
            get;
            set;
        }
        public string Descr
        {
            get;
            set;
        }
    }
}

/*
 * A customer group, referenced from Customer.Group; IdTimokat is nullable, so a group may have
 * none.
 */
#nullable disable
namespace FenteTia.Models
{
    
    public class CustomerGroups
    {
        public int IdOmad
        {
            get;
            set;
        }
        public string perig
        {
            get;
            set;
        }
        public string UserField1
        {
            get;
            set;
        }
        public int? IdTimokat
        {
            get;
            set;
        }
    }
}

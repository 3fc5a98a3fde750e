/*
 * Holds a delivery customer with cards, phones and addresses. It picks a default address either by
 * index or, failing that, by the first address with text.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace FenteTia.Models.Delivery
{
    public class DeliveryCustomer
    {
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public int IdPELAT { get; set; }
        public string sxolPelat { get; set; }
        public int DefaultAddressId { get; set; }
        public CustomerCard[] Cards { get; set; }
        public string[] Phones { get; set; }
        public ObservableCollection<CustomerExtraInfo> Addreses { get; set; }

        /// <summary>
        /// True only when Addreses is non-null and non-empty and DefaultAddressId is a valid
        /// zero-based index; a null Addreses makes the lifted comparisons false.
        /// </summary>
        public bool HasDefaultAddress => Addreses?.Count > 0 && DefaultAddressId > -1 && DefaultAddressId <= Addreses?.Count - 1;

        public CustomerExtraInfo DefaultAddress
        {
            get
            {
                if(Addreses?.Count > 0 && DefaultAddressId > -1 && DefaultAddressId <= Addreses?.Count - 1)
                {
                    return Addreses[DefaultAddressId];
                }
                else
                {
                    // Fallback returns the first address with non-empty text, or null if there is
                    // none; e.g. DefaultAddressId 3 with two addresses lands here.
                    return Addreses?.Where(a => a.address?.Length > 0).FirstOrDefault();
                }
            }
        }
    }
}

/*
 * Holds a customer's identity, contact, tax, bank, location and group data, with loyalty cards in
 * Cards and the group in Group; two members build a display name from lastname and firstname.
 */
namespace FenteTia.Models
{
    public class Customer
    {
        public int id
        {
            get;
            set;
        }
        public string lastname
        {
            get;
            set;
        }
        public string firstname
        {
            get;
            set;
        }
        public string fathername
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
        public string work
        {
            get;
            set;
        }
        public string afm
        {
            get;
            set;
        }
        public string phone1
        {
            get;
            set;
        }
        public string phone2
        {
            get;
            set;
        }
        public string fax
        {
            get;
            set;
        }
        public short ZONHTIM
        {
            get;
            set;
        }
        public short fpaclass
        {
            get;
            set;
        }
        public string DOY
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, unlike bank_id, idomada, TownId and TownAreaId, which hold 0 when not set.
        /// </summary>
        public int? IdDoy
        {
            get;
            set;
        }
        public string sxolia
        {
            get;
            set;
        }
        public string e_mail
        {
            get;
            set;
        }
        public string url
        {
            get;
            set;
        }
        public int bank_id
        {
            get;
            set;
        }
        public string BankAccount
        {
            get;
            set;
        }
        /// <summary>
        /// Set on its own and not derived from lastname or firstname; FullName and GetFullName
        /// ignore it.
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        public int idomada
        {
            get;
            set;
        }
        /// <summary>
        /// Lat and Lng are doubles and are 0 when unset.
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
        public short ServicingYpokat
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
        public string TownArea
        {
            get;
            set;
        }
        public int? CountryId
        {
            get;
            set;
        }
        /// <summary>
        /// Each entry is a CustomerCard with its own balance, points and transaction history.
        /// </summary>
        public CustomerCard[] Cards
        {
            get;
            set;
        }
        public CustomerGroups Group
        {
            get;
            set;
        }

        /// <summary>
        /// Always joins with one space and has no null check: lastname "L" with a null firstname
        /// gives "L ", because null concatenates as empty.
        /// </summary>
        public string GetFullName() => lastname + " " + firstname;
        /// <summary>
        /// Returns lastname alone when firstname is null, empty or whitespace, and otherwise joins
        /// them with two spaces. "L" and "F" give "L  F" here, while GetFullName gives "L F".
        /// </summary>
        public string FullName => string.IsNullOrWhiteSpace(firstname) ? lastname : lastname + "  " + firstname;
    }
}

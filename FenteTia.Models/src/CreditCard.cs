/*
 * Describes a kind of payment card with its bank, IIN start, image and payment type; the nested
 * enum lists the payment types.
 */
namespace FenteTia.Models
{
    public class CreditCard
    {
        public int ccardid
        {
            get;
            set;
        }
        public string name
        {
            get;
            set;
        }
        public int bankid
        {
            get;
            set;
        }
        public decimal KRAT_100
        {
            get;
            set;
        }
        public string iin_start
        {
            get;
            set;
        }
        public int? PaymentPosId
        {
            get;
            set;
        }
        public string ImageUrl
        {
            get;
            set;
        }
        /// <summary>
        /// Typed as the nested enum, so code outside this class names the type
        /// CreditCard.CreditPaymentType.
        /// </summary>
        public CreditPaymentType tropEisprType
        {
            get;
            set;
        }
        public bool SupportsPreloaded
        {
            get;
            set;
        }

        /// <summary>
        /// Members take implicit values from 0 upward, cash 0 through Agores 8. The capitalized
        /// aliases reuse those values, so Card equals card and both are 1, and one switch cannot
        /// list both as separate cases.
        /// </summary>
        public enum CreditPaymentType
        {
            cash,
            card,
            bank,
            axiogr,
            credit,
            tips,
            tipscard,
            Voucher,
            Agores,

            // Names the app uses for the members above; the lower-case names stay the ones
            // ToString gives.
            Cash = cash,
            Card = card,
            Credit = credit,
        }



    }
}

/*
 * Describes a card type by its number format, image and links, and strips the configured prefix
 * and suffix from a full card number.
 */
namespace FenteTia.Models
{
    public class Card
    {
        public int id
        {
            get;
            set;
        }
        public bool Active
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public CardType Type
        {
            get;
            set;
        }
        public string CardPrefix
        {
            get;
            set;
        }
        public string CardSuffix
        {
            get;
            set;
        }
        public byte CardFullLength
        {
            get;
            set;
        }
        public bool TrimPrefix
        {
            get;
            set;
        }
        public bool TrimSuffix
        {
            get;
            set;
        }
        public string ImagePath
        {
            get;
            set;
        }
        public string Colorr
        {
            get;
            set;
        }
        public int BonusId
        {
            get;
            set;
        }
        public int UserDiscountId
        {
            get;
            set;
        }
        public bool HasExtension
        {
            get;
            set;
        }

        /// <summary>
        /// Cuts by length only and never checks that the text really starts with CardPrefix or ends
        /// with CardSuffix. CardPrefix and CardSuffix must not be null, and input shorter than the
        /// part to cut makes string.Remove throw. Example: prefix "AB", suffix "Z", both trims on,
        /// "AB12345Z" becomes "12345Z" and then "12345".
        /// </summary>
        public string GetOnlyCardNumFromCard(string cardNumFull)
        {
            if (CardPrefix.Length > 0 && TrimPrefix)
            {
                cardNumFull = cardNumFull.Remove(0, CardPrefix.Length);
            }

            if (CardSuffix.Length > 0 && TrimSuffix)
            {
                cardNumFull = cardNumFull.Remove(cardNumFull.Length - CardSuffix.Length);
            }

            return cardNumFull;
        }
    }
}

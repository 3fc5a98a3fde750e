using System.Collections.Generic;

namespace FenteTia.Ordering
{
    public interface IBonusProduct : System.ICloneable
    {
        int ProductId { get; set; }
        decimal Qnt { get; set; }
        decimal DiscountAmount { get; set; }
        decimal UnitPrice { get; set; }
        IEnumerable<IBonusExtra> Extras { get; set; }
        int Points { get; set; }
        /// <summary>
        /// A value of zero or less means no bonus has claimed this line yet.
        /// </summary>
        int AppliedBonusId { get; set; }
        void SetBonusDescription(string bonunsDescr);

        //Option 1
        //Percentage discount
        //Option 2
        //Gift list
        //Option 3 
        //Fix price
        //Option 4 
        //Change unit price
    }
}

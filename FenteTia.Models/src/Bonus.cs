/*
 * Data model for a bonus rule: a condition (an equality string, one or two bounds, a unit and a
 * source type), an offer kind with its value, percent and quantity, and an active flag. Enums name
 * the offer kinds, condition sources, condition units and customer scopes.
 */
namespace FenteTia.Models
{
    public class Bonus
    {
        public int Id { get; set; }

        public string ConditionEquality { get; set; }
        public decimal ConditionValue { get; set; }
        public ConditionUnits ConditionUnit { get; set; }

        public OfferTypes OfferType { get; set; }
        public string OfferValue { get; set; }

        public PELATEffects PELATEffect { get; set; }

        public bool Active { get; set; }

        public string Perig { get; set; }

        public int DaysValidTziros { get; set; }

        public string ProgramType { get; set; }

        //New calculations
        public ConditionTypes ConditionType { get; set; }
        public decimal OfferPercent { get; set; }
        /// <summary>
        /// Holds '|'-separated parts, each (quantity*productId) or (quantity$categoryId), which the
        /// cart manager parses.
        /// </summary>
        public string ConditionCountParag { get; set; }
        public decimal ConditionValue2 { get; set; }
        public decimal OfferQuantity { get; set; }
    }

    public enum OfferTypes
    {
        Percent = 0,
        APOTHGift = 1,
        FixPrice = 2,
        ChangeUnitPrice = 3
    }

    public enum ConditionTypes
    {
        CurrentSale = 1,
        Istoriko = 2
    }

    public enum ConditionUnits
    {
        Euro,
        Points,
        CountPARAG
    }

    public enum PELATEffects
    {
        ALL = 0,
        PELATES = 1,
        LINIKISOnly = 2
    }
}

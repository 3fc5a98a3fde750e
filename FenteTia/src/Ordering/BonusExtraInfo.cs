/*
 * Holds the parsed qualifying products of a bonus, mapping each product id to its required
 * quantity.
 */
using System.Collections.Generic;

namespace FenteTia.Ordering
{
    class BonusExtraInfo
    {
        public Dictionary<int, decimal> ContitionProductAlternatives;

        public BonusExtraInfo()
        {
            ContitionProductAlternatives = new Dictionary<int, decimal>();
        }
    }
}

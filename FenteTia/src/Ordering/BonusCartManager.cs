/*
 * Applies configured bonus rules to a cart of generic product lines. ApplyBonusToCart first resets
 * lines marked by an earlier run and totals the cart value and points. It then tests each bonus
 * through IsBonusApplicable and hands it, by offer type, to a percent discount, a gift line, a
 * fixed price or a changed unit price routine. A line is claimed by setting AppliedBonusId, and
 * the discount routines skip claimed lines, so bonuses earlier in AvailableBonus take precedence.
 * Qualifying products are parsed once per bonus from ConditionCountParag and cached, and
 * subclasses supply the category-to-product lookup.
 */
using FenteTia.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FenteTia.Ordering
{
    /// <summary>
    /// T must be cloneable because gift lines and split-off remainder lines are made by cloning an
    /// existing cart line.
    /// </summary>
    public abstract class BonusCartManager<T> where T : IBonusProduct
    {
        /// <summary>
        /// Keyed by Bonus object reference, since Bonus defines no equality of its own; entries
        /// live as long as the manager.
        /// </summary>
        private Dictionary<Bonus, BonusExtraInfo> cachedBonusInfo;

        /// <summary>
        /// Customer history used by the Istoriko conditions and by both points conditions.
        /// </summary>
        public BonusCustomerInfo CustomerInfo;
        private IEnumerable<Bonus> AvailableBonus { get; set; }

        public BonusCartManager(IEnumerable<Bonus> availableBonus, BonusCustomerInfo customerInfo)
        {
            AvailableBonus = availableBonus;
            CustomerInfo = customerInfo;
            cachedBonusInfo = new Dictionary<Bonus, BonusExtraInfo>();
        }

        /// <summary>
        /// Clears earlier bonus results first, so running this twice on the same cart does not
        /// stack discounts or gifts: a gift line of an earlier run is taken out, and split lines
        /// added by an earlier run stay in the cart.
        /// </summary>
        public async Task ApplyBonusToCart(ICollection<T> cartProducts)
        {
            //Remove previous bonus
            foreach (var itm in cartProducts.ToList())
            {
                // The loop runs over a ToList snapshot, so gift lines can be removed from
                // cartProducts during it. APOTHGift lines are dropped entirely, while other marked
                // lines keep their row and lose only the discount and mark.
                if (itm.AppliedBonusId > 0)
                {
                    if (AvailableBonus.Any(b => b.Id == itm.AppliedBonusId && b.OfferType == OfferTypes.APOTHGift))
                        cartProducts.Remove(itm);
                    itm.AppliedBonusId = 0;
                    itm.DiscountAmount = 0;
                }
            }

            // Totals are taken once, after the reset and before any bonus is applied, so later
            // bonuses are tested against the same figures. For example, lines of 2 × 10 and 1 × 5
            // give 25.
            var cartAmmout = cartProducts.Sum(x => x.UnitPrice * x.Qnt);
            var cartPoints = SumCartPoints(cartProducts);

            // Bonuses run in the enumeration order of AvailableBonus, and a later bonus only sees
            // the lines that earlier ones left unclaimed.
            foreach (Bonus bonus in AvailableBonus)
            {
                //Za kathe bonus
                if (await IsBonusApplicable(cartProducts, bonus, cartAmmout, cartPoints))
                {
                    if (bonus.OfferType == OfferTypes.Percent) //Option 1 , Percentage discount
                    {
                        foreach (var x in cartProducts)
                        {
                            // A line that is already discounted or claimed keeps its first bonus,
                            // so percent bonuses do not stack.
                            if (x.DiscountAmount == 0 && x.AppliedBonusId <= 0) //Has not discounts yet
                            {
                                // With OfferPercent 10 on 3 × 4.00, the discount is 0.10 × 12.00 =
                                // 1.20.
                                x.DiscountAmount = (bonus.OfferPercent / 100m) * (x.UnitPrice * x.Qnt);
                                x.AppliedBonusId = bonus.Id;
                            }
                        }
                    }
                    else if (bonus.OfferType == OfferTypes.APOTHGift) //Option 2 Giftlist
                        await ApplyProductGiftBonus(cartProducts, bonus);
                    else if (bonus.OfferType == OfferTypes.FixPrice) //Option 3 Fix Price
                        await ApplyFixedPriceBonus(cartProducts, bonus);
                    else if (bonus.OfferType == OfferTypes.ChangeUnitPrice) //Option 4 , Change unit price
                        await ApplyChangePriceBonus(cartProducts, bonus);
                }
            }
        }

        /// <summary>
        /// Adds one zero-priced gift line for a single qualifying product of the bonus, with the
        /// quantity parsed from its condition part (or OfferQuantity when that is positive).
        /// </summary>
        private async Task ApplyProductGiftBonus(ICollection<T> cartProducts, Bonus bonus)
        {
            var bonusInfo = await GetBonusInfo(bonus);

            if (bonusInfo != null && bonusInfo.ContitionProductAlternatives.Count > 0 && cartProducts.Count > 0)
            {
                // The gift line is cloned from the first cart line so it carries the same concrete
                // type; an empty cart has no line to clone and gets no gift.
                var tmp = cartProducts.First();
                var giftProd = (T)tmp.Clone();
                // First() takes whichever entry the dictionary enumerates first, and only one gift
                // product is added even when several are listed.
                var appliedProd = bonusInfo.ContitionProductAlternatives.First(); //Giati tha mpori na yparxoun polla products epelegmena

                giftProd.ProductId = appliedProd.Key;
                // Price, discount and points are cleared, so the gift adds nothing to value or
                // point totals.
                giftProd.UnitPrice = 0;
                giftProd.DiscountAmount = 0;
                giftProd.Points = 0;
                giftProd.Qnt = appliedProd.Value;
                // The bonus id lets the next ApplyBonusToCart run recognise this line as a gift
                // and remove it.
                giftProd.AppliedBonusId = bonus.Id;


                cartProducts.Add(giftProd);
            }
            return;
        }

        /// <summary>
        /// Gives qualifying unclaimed lines the unit price OfferValue by recording the difference
        /// as a discount. This happens only once their combined quantity reaches the quantity of
        /// the first listed product.
        /// </summary>
        private async Task ApplyChangePriceBonus(ICollection<T> cartProducts, Bonus bonus)
        {
            decimal finalPrice = 0;
            var bonusInfo = await GetBonusInfo(bonus);

            // decimal.Parse uses the current culture, and a non-numeric OfferValue throws.
            finalPrice = decimal.Parse(bonus.OfferValue);

            var matchingCartProducts = cartProducts.Where(x => x.AppliedBonusId <= 0).Where(x => bonusInfo.ContitionProductAlternatives.ContainsKey(x.ProductId));
            var matchingQty = matchingCartProducts.Select(x => x.Qnt).Sum();
            // The threshold is the quantity of the first dictionary entry, even when listed
            // products carry different quantities.
            if (matchingQty >= bonusInfo.ContitionProductAlternatives.First().Value)
            {
                decimal qtySum = 0;
                foreach (var x in cartProducts)
                {
                    // A positive OfferQuantity caps the units that get the new price. It is
                    // checked before each line, so the units of the last line handled are not
                    // trimmed to the cap.
                    if (bonus.OfferQuantity > 0 && qtySum >= bonus.OfferQuantity)
                        break;

                    if (x.AppliedBonusId <= 0 && bonusInfo.ContitionProductAlternatives.ContainsKey(x.ProductId))
                    {
                        // Per line, at most the quantity listed for that product is discounted.
                        bonusInfo.ContitionProductAlternatives.TryGetValue(x.ProductId, out var matchingQty1);

                        var offerFixAmount = x.UnitPrice - finalPrice;
                        // Only lines priced above the new price are discounted. For example, unit
                        // price 12, OfferValue 9, Qnt 4 and listed quantity 2 give a discount of 3
                        // × 2 = 6 and add 2 to qtySum. A line at or below the new price stays
                        // unclaimed.
                        if (offerFixAmount > 0)
                        {
                            if (x.Qnt <= matchingQty1)
                                matchingQty1 = x.Qnt;

                            x.DiscountAmount = offerFixAmount * matchingQty1;
                            x.AppliedBonusId = bonus.Id;
                            qtySum += matchingQty1;
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Sells qualifying units in bundles at a fixed total OfferValue per bundle and discounts
        /// the difference from list price. A line is split when only part of it falls into a
        /// bundle.
        /// </summary>
        private async Task ApplyFixedPriceBonus(ICollection<T> cartProducts, Bonus bonus)
        {
            decimal finalPrice = 0;
            var bonusInfo = await GetBonusInfo(bonus);
            if (bonusInfo != null)
            {
                finalPrice = decimal.Parse(bonus.OfferValue);

                //Calculate the conditional products of cart
                var matchingCartProducts = cartProducts.Where(x => x.AppliedBonusId <= 0);
                var matchingTotal = matchingCartProducts.Where(x => bonusInfo.ContitionProductAlternatives.ContainsKey(x.ProductId)).Select(x => x.Qnt).Sum();
                // Rounds the qualifying quantity down to whole bundles; with bundle size 3 and 7
                // units this gives 6.
                var matchingQty = decimal.Truncate(matchingTotal / bonusInfo.ContitionProductAlternatives.First().Value) * bonusInfo.ContitionProductAlternatives.First().Value;
                // GetBonusInfo has already written a positive OfferQuantity into every entry, so
                // here both formulas give the same result.
                if (bonus.OfferQuantity > 0)
                {
                    matchingQty = decimal.Truncate(matchingTotal / bonus.OfferQuantity) * bonus.OfferQuantity;
                }


                // Claims lines one at a time until all bundled units are covered, each pass taking
                // the first qualifying line still unclaimed.
                while (matchingQty >= 1)
                {
                    //Anazitisi gia product miden h megalytero/isi me matching qty
                    var prod = matchingCartProducts.Where(x => x.AppliedBonusId <= 0).FirstOrDefault(x => bonusInfo.ContitionProductAlternatives.ContainsKey(x.ProductId));
                    // A line holding at least the remaining bundled units is cut to exactly those
                    // units, and its rest moves to a new unclaimed line.
                    if (prod.Qnt >= matchingQty)
                    {
                        var prodInitialQty = prod.Qnt;
                        prod.Qnt = matchingQty;
                        //finalPrice/Qty* matchingQty/matchingProducts
                        var discount = finalPrice * matchingQty / bonusInfo.ContitionProductAlternatives.First().Value; ;
                        prod.DiscountAmount = (prod.UnitPrice * prod.Qnt) - discount;
                        prod.AppliedBonusId = bonus.Id;

                        if (prodInitialQty > matchingQty)
                        {
                            var tmpProd = (T)prod.Clone();
                            tmpProd.Qnt = prodInitialQty - matchingQty;
                            tmpProd.DiscountAmount = 0;
                            tmpProd.AppliedBonusId = 0;
                            cartProducts.Add(tmpProd);
                        }

                        // prod.Qnt now equals matchingQty, so this ends the loop.
                        matchingQty -= prod.Qnt;
                    }
                    else
                    {
                        // A smaller line is claimed whole at its share of the bundle price; 2
                        // units of a bundle priced 10 for 3 cost about 6.67. The loop then
                        // continues with the units still owed.
                        var discount = (finalPrice * prod.Qnt) / bonusInfo.ContitionProductAlternatives.First().Value; ;
                        prod.DiscountAmount = (prod.UnitPrice * prod.Qnt) - discount;
                        prod.AppliedBonusId = bonus.Id;
                        matchingQty -= prod.Qnt;
                    }
                }
            }
        }

        /// <summary>
        /// Like ApplyBonusToCart, this passes the cart total and cart points as the added
        /// turnover and added points.
        /// </summary>
        public async Task<List<Bonus>> GetApplicableBonus(IEnumerable<T> cartProducts)
        {
            // Leaves the cart unchanged, and lines still marked from an earlier run stay excluded
            // from count conditions.
            List<Bonus> results = new List<Bonus>();

            var sumaxia = cartProducts.Sum(x => x.UnitPrice * x.Qnt);
            var sumPoints = SumCartPoints(cartProducts);

            foreach (var bonus in AvailableBonus)
            {
                if (await IsBonusApplicable(cartProducts, bonus, sumaxia, sumPoints))
                    results.Add(bonus);
            }

            return results;
        }

        /// <summary>
        /// Picks the figure to compare by unit and source. Euro compares the cart value
        /// (CurrentSale) or customer turnover plus the cart value (Istoriko). Points compares the
        /// stored customer total (CurrentSale) or that total plus cart points (Istoriko).
        /// CountPARAG with CurrentSale counts cart quantities.
        /// </summary>
        public async Task<bool> IsBonusApplicable(IEnumerable<T> cartProducts, Bonus bonus, decimal addedTurnover, int addedPoints)
        {
            if (bonus.ConditionUnit == ConditionUnits.Euro)
            {
                if (bonus.ConditionType == ConditionTypes.CurrentSale)
                    return CheckCondition<decimal>(bonus.ConditionEquality, bonus.ConditionValue,
                        bonus.ConditionValue2, addedTurnover);
                else if (bonus.ConditionType == ConditionTypes.Istoriko)
                    return CheckCondition<decimal>(bonus.ConditionEquality, bonus.ConditionValue, bonus.ConditionValue2,
                        CustomerInfo.Turnover + addedTurnover);
            }
            else if (bonus.ConditionUnit == ConditionUnits.Points)
            {
                if (bonus.ConditionType == ConditionTypes.CurrentSale)
                    return CheckCondition<decimal>(bonus.ConditionEquality, bonus.ConditionValue, bonus.ConditionValue2,
                        CustomerInfo.TotalPoints);
                else if (bonus.ConditionType == ConditionTypes.Istoriko)
                    return CheckCondition<int>(bonus.ConditionEquality, (int)bonus.ConditionValue,
                        (int)bonus.ConditionValue2, CustomerInfo.TotalPoints + addedPoints);
            }
            else if (bonus.ConditionUnit == ConditionUnits.CountPARAG)
            {
                if (bonus.ConditionType == ConditionTypes.CurrentSale) //Check if those products are in sale right now
                    return await IsBonusCountParagValid(cartProducts, bonus);
            }
            // Any other combination, such as CountPARAG with Istoriko or an unset ConditionType,
            // is never applicable.
            return false;
        }

        public abstract Task<IEnumerable<int>> GetProductsOfCategory(int categoryId);

        /// <summary>
        /// Parses ConditionCountParag into a map of product id to required quantity, expanding each
        /// category part to all of its products.
        /// </summary>
        private async Task<BonusExtraInfo> GetBonusInfo(Bonus bonus)
        {
            if (!cachedBonusInfo.TryGetValue(bonus, out var bonusInfo))
            {
                bonusInfo = new BonusExtraInfo();
                // Parentheses are stripped from each part before it is split on '$' for a category
                // or '*' for a product.
                var condParts = bonus.ConditionCountParag.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var itm in condParts)
                {
                    if (itm.Contains("$")) //category
                    {
                        var helpStr = itm.Replace("(", "").Replace(")", "").Split('$');
                        var posot1 = decimal.Parse(helpStr[0]);
                        // A positive OfferQuantity replaces every parsed quantity.
                        if (bonus.OfferQuantity > 0)
                        {
                            posot1 = bonus.OfferQuantity;
                        }
                        var catId = int.Parse(helpStr[1]);
                        var prodIdsOfCategory = await GetProductsOfCategory(catId);
                        foreach (var prod in prodIdsOfCategory)
                        {
                            // A product id that appears twice, for example in two listed
                            // categories, keeps the quantity of its first part.
                            bonusInfo.ContitionProductAlternatives.TryAdd(prod, posot1);
                        }
                    }
                    else //product
                    {
                        var helpStr = itm.Replace("(", "").Replace(")", "").Split('*');
                        var posot = decimal.Parse(helpStr[0]);
                        if (bonus.OfferQuantity > 0)
                        {
                            posot = bonus.OfferQuantity;
                        }
                        var idApoth = int.Parse(helpStr[1]);
                        bonusInfo.ContitionProductAlternatives.TryAdd(idApoth, posot);
                    }
                }
                // A parse exception is thrown before this line, so nothing is cached and the next
                // call parses again.
                cachedBonusInfo.Add(bonus, bonusInfo);
            }

            return bonusInfo;
        }

        /// <summary>
        /// Parts are combined with OR, and the method returns true as soon as one is met.
        /// Quantities here are the raw parsed ones, not OfferQuantity.
        /// </summary>
        private async Task<bool> IsBonusCountParagValid(IEnumerable<T> cartProducts, Bonus bonus)
        {
            try
            {
                List<SelectionPosotAndValues> ConditionList = new List<SelectionPosotAndValues>();
                var condParts = bonus.ConditionCountParag.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var itm in condParts) //CountParag itoy BONUS h array of selection
                {
                    //Apo tis 2 epiloes xrhsimopoiounte h (300*$31555)
                    if (itm.Contains("$")) //category
                    {
                        var helpStr = itm.Replace("(", "").Replace(")", "").Split('$');
                        var posot = decimal.Parse(helpStr[0]); ;
                        var thProductsOfCategory = await GetProductsOfCategory(int.Parse(helpStr[1]));
                        var productIdsOfCategory = thProductsOfCategory.AsEnumerable();
                        // For '(5$12)', unclaimed lines of category 12 holding 3 and 2 units sum
                        // to 5 and pass.
                        var sumTheposotProsfores = cartProducts.Where(x => (productIdsOfCategory.Contains(x.ProductId)) && x.AppliedBonusId <= 0).Sum(x => x.Qnt);
                        if (sumTheposotProsfores >= posot)
                        {
                            return true;
                        }
                    }
                    else //product
                    {
                        var helpStr = itm.Replace("(", "").Replace(")", "").Split('*');
                        // Product parts are only collected here and checked after the category
                        // parts, so a category match returns first.
                        decimal posot = Convert.ToDecimal(helpStr[0]);
                        ConditionList.Add(new SelectionPosotAndValues()
                        {
                            posot = posot,
                            idApoth = Convert.ToInt32(helpStr[1])
                        });
                    }
                }
                foreach (var itm in cartProducts)
                {
                    // Units are summed over all unclaimed lines of the same product, so a product
                    // split across lines counts in full.
                    var theposot = cartProducts.Where(x => x.ProductId == itm.ProductId && x.AppliedBonusId <= 0).Sum(x => x.Qnt);
                    if (ConditionList.Any(k => k.posot <= theposot && k.idApoth == itm.ProductId))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                // Any parse or lookup failure, including one from GetProductsOfCategory, makes the
                // bonus count as not applicable instead of propagating.
                return false;
            }
        }

        /// <summary>
        /// Compares actualValue to ConditionValue with the named operator, and an unknown or null
        /// operator yields false.
        /// </summary>
        private bool CheckCondition<C>(string ConditionEquality, C ConditionValue, C ConditionValue2, C actualValue)
            where C : IComparable<C>
        {
            if (ConditionEquality == ">=")
            {
                if (actualValue.CompareTo(ConditionValue) >= 0)
                    return true;
            }
            else if (ConditionEquality == ">")
            {
                if (actualValue.CompareTo(ConditionValue) > 0)
                    return true;
            }
            else if (ConditionEquality == "=")
            {
                if (actualValue.CompareTo(ConditionValue) == 0)
                    return true;
            }
            else if (ConditionEquality == "<=")
            {
                if (actualValue.CompareTo(ConditionValue) <= 0)
                    return true;
            }
            else if (ConditionEquality == "<")
            {
                if (actualValue.CompareTo(ConditionValue) < 0)
                    return true;
            }
            else if (ConditionEquality == "BETWEEN")
            {
                // BETWEEN is inclusive at both ends; with bounds 100 and 200, both 100 and 200
                // pass but 200.01 does not.
                if (actualValue.CompareTo(ConditionValue) >= 0 && actualValue.CompareTo(ConditionValue2) <= 0)
                    return true;
            }

            return false;
        }

        private int SumCartPoints(IEnumerable<T> cartProducts)
        {
            if (cartProducts.Count() == 0)
                return 0;

            // The cast to int truncates each line's quantity, so 2.5 units of a 4-point product
            // count as 8 points.
            return cartProducts.Sum(x => (int)x.Qnt * x.Points);
        }
    }

    /// <summary>
    /// Turnover is added to the cart value for Istoriko euro conditions, and TotalPoints serves
    /// both points conditions.
    /// </summary>
    public class BonusCustomerInfo
    {
        public BonusCustomerInfo(decimal turnover, int points)
        {
            Turnover = turnover;
            TotalPoints = points;
        }
        public decimal Turnover { get; set; }
        public int TotalPoints { get; set; }
    }
}

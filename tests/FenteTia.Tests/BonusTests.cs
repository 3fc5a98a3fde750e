using FenteTia.Models;
using FenteTia.Ordering;

namespace FenteTia.Tests;

public class BonusTests
{
    class Line : IBonusProduct
    {
        public int ProductId { get; set; }
        public decimal Qnt { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal UnitPrice { get; set; }
        public IEnumerable<IBonusExtra> Extras { get; set; }
        public int Points { get; set; }
        public int AppliedBonusId { get; set; }
        public void SetBonusDescription(string bonunsDescr) { }
        public object Clone() => MemberwiseClone();
    }

    // Category 20 holds products 5 and 6.
    class Manager(params Bonus[] bonus) : BonusCartManager<Line>(bonus, new BonusCustomerInfo(0, 0))
    {
        public override Task<IEnumerable<int>> GetProductsOfCategory(int categoryId) =>
            Task.FromResult<IEnumerable<int>>(categoryId == 20 ? new[] { 5, 6 } : Array.Empty<int>());
    }

    static Bonus CountParag(OfferTypes offer, string rule, string value = null) => new Bonus
    {
        Id = 9, ConditionUnit = ConditionUnits.CountPARAG, ConditionType = ConditionTypes.CurrentSale,
        ConditionCountParag = rule, OfferType = offer, OfferValue = value
    };

    [Fact]
    public async Task PercentOnTheSaleAmount()
    {
        var bonus = new Bonus { Id = 1, ConditionUnit = ConditionUnits.Euro, ConditionType = ConditionTypes.CurrentSale, ConditionEquality = ">=", ConditionValue = 10, OfferType = OfferTypes.Percent, OfferPercent = 10 };
        var cart = new List<Line> { new() { ProductId = 1, Qnt = 3, UnitPrice = 4 } };
        await new Manager(bonus).ApplyBonusToCart(cart);
        Assert.Equal(1.2m, cart[0].DiscountAmount);
        Assert.Equal(1, cart[0].AppliedBonusId);

        var small = new List<Line> { new() { ProductId = 1, Qnt = 2, UnitPrice = 4 } };
        await new Manager(bonus).ApplyBonusToCart(small);
        Assert.Equal(0, small[0].DiscountAmount);
    }

    [Fact]
    public async Task GiftLineAddedWhenTheRuleIsMet()
    {
        var cart = new List<Line> { new() { ProductId = 7, Qnt = 2, UnitPrice = 3 } };
        var gift = new Manager(CountParag(OfferTypes.APOTHGift, "(2*7)"));
        await gift.ApplyBonusToCart(cart);
        Assert.Equal(2, cart.Count);
        Assert.Equal((7, 2m, 0m, 9), (cart[1].ProductId, cart[1].Qnt, cart[1].UnitPrice, cart[1].AppliedBonusId));
        // Applied again to the same cart, the rule still gives one gift.
        await gift.ApplyBonusToCart(cart);
        Assert.Equal(2, cart.Count);

        // Product 5 stands in category 20 and on its own.
        var both = new List<Line> { new() { ProductId = 5, Qnt = 1, UnitPrice = 3 } };
        await new Manager(CountParag(OfferTypes.APOTHGift, "(1$20)|(1*5)")).ApplyBonusToCart(both);
        Assert.Equal((5, 0m), (both[1].ProductId, both[1].UnitPrice));

        // A gift for the customer's history meets an empty cart.
        var history = new Bonus { Id = 4, ConditionUnit = ConditionUnits.Euro, ConditionType = ConditionTypes.Istoriko, ConditionEquality = ">=", ConditionCountParag = "(1*7)", OfferType = OfferTypes.APOTHGift };
        var empty = new List<Line>();
        await new Manager(history).ApplyBonusToCart(empty);
        Assert.Empty(empty);

        var one = new List<Line> { new() { ProductId = 7, Qnt = 1, UnitPrice = 3 } };
        await new Manager(CountParag(OfferTypes.APOTHGift, "(2*7)")).ApplyBonusToCart(one);
        Assert.Single(one);
    }

    [Fact]
    public async Task GiftLineTakesNoDiscountOrPointsFromTheLineItIsClonedFrom()
    {
        // The changed price discounts line 5 first; the gift is cloned from that line.
        var change = CountParag(OfferTypes.ChangeUnitPrice, "(2*5)", "3.50");
        change.Id = 8;
        var cart = new List<Line> { new() { ProductId = 5, Qnt = 2, UnitPrice = 5, Points = 4 }, new() { ProductId = 7, Qnt = 2, UnitPrice = 3 } };
        await new Manager(change, CountParag(OfferTypes.APOTHGift, "(1*7)")).ApplyBonusToCart(cart);
        Assert.Equal((3m, 8), (cart[0].DiscountAmount, cart[0].AppliedBonusId));
        Assert.Equal((7, 0m, 0m, 0, 9), (cart[2].ProductId, cart[2].UnitPrice, cart[2].DiscountAmount, cart[2].Points, cart[2].AppliedBonusId));
    }

    [Fact]
    public async Task FixedBundlePriceSplitsTheRemainder()
    {
        // 3 of category 20 for 10.00; 7 units at 4.00 make two bundles and one unit at full price.
        var cart = new List<Line> { new() { ProductId = 5, Qnt = 7, UnitPrice = 4 } };
        await new Manager(CountParag(OfferTypes.FixPrice, "(3$20)", "10")).ApplyBonusToCart(cart);
        Assert.Equal(2, cart.Count);
        Assert.Equal((6m, 4m, 9), (cart[0].Qnt, cart[0].DiscountAmount, cart[0].AppliedBonusId));
        Assert.Equal((1m, 0m, 0), (cart[1].Qnt, cart[1].DiscountAmount, cart[1].AppliedBonusId));
    }

    [Fact]
    public async Task ChangedUnitPrice()
    {
        var cart = new List<Line> { new() { ProductId = 5, Qnt = 2, UnitPrice = 5 }, new() { ProductId = 8, Qnt = 1, UnitPrice = 5 } };
        await new Manager(CountParag(OfferTypes.ChangeUnitPrice, "(2*5)", "3.50")).ApplyBonusToCart(cart);
        Assert.Equal(3m, cart[0].DiscountAmount);
        Assert.Equal(0m, cart[1].DiscountAmount);
    }

    [Fact]
    public async Task ChangedUnitPriceLeavesLinesOfAnEarlierBonus()
    {
        // Line 6 gets the fixed price first; the changed price for category 20 takes only line 5.
        var fix = CountParag(OfferTypes.FixPrice, "(2*6)", "8");
        fix.Id = 8;
        var cart = new List<Line> { new() { ProductId = 6, Qnt = 2, UnitPrice = 5 }, new() { ProductId = 5, Qnt = 2, UnitPrice = 5 } };
        await new Manager(fix, CountParag(OfferTypes.ChangeUnitPrice, "(2$20)", "3.50")).ApplyBonusToCart(cart);
        Assert.Equal((2m, 8), (cart[0].DiscountAmount, cart[0].AppliedBonusId));
        Assert.Equal((3m, 9), (cart[1].DiscountAmount, cart[1].AppliedBonusId));
    }

    [Fact]
    public async Task CountParagRules()
    {
        var category = CountParag(OfferTypes.Percent, "(3$20)");
        var product = CountParag(OfferTypes.Percent, "(4*6)|(2*5)");
        var manager = new Manager();
        // Lines of one category add up; lines of one product add up; claimed lines do not count.
        Assert.True(await manager.IsBonusApplicable(new[] { new Line { ProductId = 5, Qnt = 1 }, new Line { ProductId = 6, Qnt = 2 } }, category, 0, 0));
        Assert.False(await manager.IsBonusApplicable(new[] { new Line { ProductId = 5, Qnt = 1 }, new Line { ProductId = 8, Qnt = 2 } }, category, 0, 0));
        Assert.True(await manager.IsBonusApplicable(new[] { new Line { ProductId = 5, Qnt = 1 }, new Line { ProductId = 5, Qnt = 1 } }, product, 0, 0));
        Assert.False(await manager.IsBonusApplicable(new[] { new Line { ProductId = 5, Qnt = 1 }, new Line { ProductId = 5, Qnt = 1, AppliedBonusId = 3 } }, product, 0, 0));
        Assert.False(await manager.IsBonusApplicable(new[] { new Line { ProductId = 6, Qnt = 3 } }, product, 0, 0));
    }
}

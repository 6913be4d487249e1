/*
 * Runs the promotion engine's Calc over a JSON sale and a JSON promotion list and reads back each
 * line's value. The helpers build everything with defaults, a sale in L1 and promotions that are
 * active, valid from yesterday to tomorrow and open from midnight, so each test overrides only the
 * field it checks. The cases cover each promotion code with the expected totals of lines A and B,
 * tiers that span lines, the filters that skip a promotion, priority order, a sale-wide promotion
 * stopping the rest, and an unknown code.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Tests.Net10.CylaZa;

public class PromotionsTests
{
    // A sale in location L1, by default of 2 x A at 10 and 1 x B at 5.
    private static string Sale(JsonArray? lines) => new JsonObject
    {
        ["location"] = "L1", ["taxIncluded"] = true, ["globalDiscount"] = 0,
        ["items"] = lines ?? new JsonArray(Line("A", 10, 2), Line("B", 5, 1)),
    }.ToJsonString();

    /// <summary>
    /// Each line starts with value equal to price times quantity and alreadyCalc false, the state
    /// before any promotion; family F lets family-scoped promotions match it.
    /// </summary>
    private static JsonObject Line(string code, double price, double qty) => new()
    {
        ["code"] = code, ["familyId"] = "F", ["subFamilyId"] = "S", ["price"] = price, ["priceNet"] = price,
        ["qty"] = qty, ["value"] = price * qty, ["discount"] = 0, ["alreadyCalc"] = false,
    };

    private static JsonObject Item(string id, string offer = "", double valueX = 0, int parentType = 0, string parentId = "") => new()
    {
        ["itemId"] = id, ["parentType"] = parentType, ["parentId"] = parentId, ["valueX"] = valueX, ["offerItemId"] = offer,
    };

    private static JsonObject Tier(double qtyX, double qtyY, double valueX) => new()
    {
        ["qtyX"] = qtyX, ["qtyY"] = qtyY, ["valueX"] = valueX, ["valueY"] = 0,
    };

    /// <summary>
    /// The Guid id keeps every promotion distinct; the interval fields are today's date plus a
    /// time, so intervalEnd sets when today's window closes.
    /// </summary>
    private static JsonObject Promo(int code, JsonArray? items = null, double valueX = 0, double valueY = 0,
        double discountValue = 0, double discountPerc = 0, double qtyX = 0, double qtyY = 0, int priority = 1,
        bool active = true, bool progressive = false, JsonArray? locations = null, JsonArray? baselines = null,
        DateTime? endDate = null, string intervalEnd = "23:59:59")
    {
        var today = DateTime.Today;
        return new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(), ["origin"] = "test", ["active"] = active, ["valueX"] = valueX,
            ["valueY"] = valueY, ["discountValue"] = discountValue, ["discountPerc"] = discountPerc,
            ["taxIncluded"] = true, ["qtyX"] = qtyX, ["qtyY"] = qtyY, ["code"] = code, ["description"] = $"promo {code}",
            ["startDate"] = today.AddDays(-1), ["endDate"] = endDate ?? today.AddDays(1),
            ["intervalstart"] = today, ["intervalend"] = today.Add(TimeSpan.Parse(intervalEnd)),
            ["priority"] = priority, ["ignoreList"] = false, ["useGlobalDiscount"] = false, ["groupByProduct"] = false,
            ["progressive"] = progressive, ["locations"] = locations ?? new JsonArray(),
            ["items"] = items ?? new JsonArray(), ["baselines"] = baselines ?? new JsonArray(),
        };
    }

    private static JsonArray Calc(params JsonObject[] promotions) => CalcSale(null, promotions);

    private static JsonArray CalcSale(JsonArray? lines, params JsonObject[] promotions)
    {
        // Calc takes the sale and an object holding the promotion list as JSON strings, and the
        // test reads the items array of its JSON result, where the tests expect A at index 0 and B
        // at 1.
        string result = new global::CylaZa.Promotions().Calc(Sale(lines), new JsonObject { ["items"] = new JsonArray(promotions) }.ToJsonString());
        return JsonNode.Parse(result)!["items"]!.AsArray();
    }

    private static void AssertValues(JsonArray items, double a, double b)
    {
        // Values compare to 2 decimal places, so differences below a cent do not fail a case.
        Assert.Equal(a, (double)items[0]!["value"]!, 2);
        Assert.Equal(b, (double)items[1]!["value"]!, 2);
    }

    [Fact]
    public void GetTypesListsEveryAdapterOnce()
    {
        var items = JsonNode.Parse(new global::CylaZa.Promotions().GetTypes())!["items"]!.AsArray();
        var codes = items.Select(i => (int)i!["code"]!).OrderBy(c => c).ToArray();
        // Sorting and comparing with 1 to 24 fails on a missing code and on a code listed twice,
        // since a duplicate lengthens the array.
        Assert.Equal(Enumerable.Range(1, 24).ToArray(), codes);
    }

    /// <summary>
    /// Each case gives the expected values of A (2 x 10 = 20) and B (5). Worked examples: 10 % off
    /// A gives 18; code 3 takes 5 off the 25 total, split by value, so A 20 - 4 = 16 and B 5 - 1 =
    /// 4; code 7 takes 2 for each whole 10 of 25, so 4 off, A 16.8 and B 4.2.
    /// </summary>
    public static TheoryData<JsonObject, double, double> Families() => new()
    {
        // line discounts: %, value per unit, flyer fixed price
        { Promo(1, new JsonArray(Item("A")), discountPerc: 10), 18, 5 },
        { Promo(1, discountPerc: 10), 18, 4.5 }, // no items: every item
        { Promo(2, new JsonArray(Item("A")), discountValue: 1), 18, 5 },
        { Promo(24, new JsonArray(Item("A", valueX: 7))), 14, 5 },
        // buy X pay Y; buy X take Y with % and with a fixed price
        { Promo(4, new JsonArray(Item("A")), qtyX: 2, qtyY: 1), 10, 5 },
        { Promo(8, new JsonArray(Item("A", "B")), discountPerc: 50), 20, 2.5 },
        { Promo(10, new JsonArray(Item("A", "B")), valueX: 1), 20, 1 },
        // the cheaper / the more expensive item free
        { Promo(5, new JsonArray(Item("A"), Item("B")), qtyX: 2), 20, 0 },
        { Promo(6, new JsonArray(Item("A"), Item("B")), qtyX: 2), 10, 5 },
        // each N items, all items from N purchased
        { Promo(11, new JsonArray(Item("A")), qtyX: 2, discountPerc: 50), 15, 5 },
        // sale-wide: X off from a total, X off every Y spent
        { Promo(3, valueX: 20, discountValue: 5), 16, 4 },
        { Promo(7, valueX: 2, valueY: 10), 16.8, 4.2 },
        // baselines
        { Promo(19, new JsonArray(Item("A")), baselines: new JsonArray(new JsonObject { ["qtyX"] = 1, ["qtyY"] = 5, ["valueX"] = 10, ["valueY"] = 0 })), 18, 5 },
    };

    [Theory]
    [MemberData(nameof(Families))]
    public void CalcAppliesEachPromotionFamily(JsonObject promotion, double a, double b)
    {
        AssertValues(Calc(promotion), a, b);
    }

    [Fact]
    public void ALineDiscountedByValueKeepsItsFamilyForAProgressiveFamilyPromotion()
    {
        // A first loses 1 by value, to 9; the progressive 10 % family promotion must still match
        // it by family F and take it to 9 x 0.9 = 8.1.
        var items = CalcSale(new JsonArray(Line("A", 10, 1)),
            Promo(2, new JsonArray(Item("A")), discountValue: 1, priority: 1),
            Promo(1, new JsonArray(Item("", parentType: 1, parentId: "F")), discountPerc: 10, progressive: true, priority: 2));
        Assert.Equal(8.1, (double)items[0]!["value"]!, 2);
    }

    [Fact]
    public void AllItemsFromNPurchasedCapsTheDiscountedUnitsAndNeverRaisesAPrice()
    {
        // 5 x 10, the 2 units past the first 2 at 10 % off
        var capped = CalcSale(new JsonArray(Line("A", 10, 5)), Promo(16, new JsonArray(Item("A")), discountPerc: 10, qtyX: 2, qtyY: 2));
        Assert.Equal(48, (double)capped[0]!["value"]!, 2);
        // a fixed price of 7: B at 5 keeps its price
        AssertValues(Calc(Promo(18, new JsonArray(Item("A"), Item("B")), valueX: 7)), 14, 5);
    }

    [Fact]
    public void BuyOneTakeAnotherOfTheSameItemDiscountsOneUnitInEachWholePair()
    {
        // Three units make one whole pair: one unit at 50 % off gives 10 + 5 + 10 = 25, and the
        // third unit pairs with nothing.
        var items = CalcSale(new JsonArray(Line("A", 10, 3)), Promo(8, new JsonArray(Item("A", "A")), discountPerc: 50));
        Assert.Equal(25, (double)items[0]!["value"]!, 2);
    }

    /// <summary>
    /// Over the six units the expected values match 10 % off each unit for code 19 (40 to 36), a
    /// price of 7 per unit for code 20 (4 x 7 = 28) and 1 off per unit for code 22.
    /// </summary>
    public static TheoryData<JsonObject, double, double> TiersAcrossLines() => new()
    {
        // A 4 x 10 and B 2 x 10: two tiers of 3 units, the second begun on A and ended on B
        { Promo(19, new JsonArray(Item("A"), Item("B")), baselines: new JsonArray(Tier(1, 3, 10))), 36, 18 },
        { Promo(20, new JsonArray(Item("A"), Item("B")), baselines: new JsonArray(Tier(1, 3, 7))), 28, 14 },
        { Promo(22, new JsonArray(Item("A"), Item("B")), baselines: new JsonArray(Tier(1, 3, 1))), 36, 18 },
    };

    [Theory]
    [MemberData(nameof(TiersAcrossLines))]
    public void ATierBegunOnOneLineEndsOnTheNext(JsonObject promotion, double a, double b)
    {
        AssertValues(CalcSale(new JsonArray(Line("A", 10, 4), Line("B", 10, 2)), promotion), a, b);
    }

    [Fact]
    public void ATierOfValueTakesItsAmountOnceAcrossLines()
    {
        // 6 units: the tier of 4 takes 10 off (7.5 on A's 3, 2.5 on B), then 2 off for B's other 2
        var items = CalcSale(new JsonArray(Line("A", 10, 3), Line("B", 10, 3)),
            Promo(23, new JsonArray(Item("A"), Item("B")), baselines: new JsonArray(Tier(4, 4, 10), Tier(1, 3, 2))));
        AssertValues(items, 22.5, 25.5);
    }

    /// <summary>
    /// For A's 4 units code 19 gives 36, code 20 gives 4 x 7 = 28, code 22 gives 36 and code 23
    /// takes its 10 once, 40 - 10 = 30; B stays at 20 in every case.
    /// </summary>
    public static TheoryData<JsonObject, double> TiersUsedUpOnTheFirstLine() => new()
    {
        // A 4 x 10 and B 2 x 10: the only tier, of 4 units, ends on A, and B's 2 units make none
        { Promo(19, new JsonArray(Item("A"), Item("B")), baselines: new JsonArray(Tier(4, 4, 10))), 36 },
        { Promo(20, new JsonArray(Item("A"), Item("B")), baselines: new JsonArray(Tier(4, 4, 7))), 28 },
        { Promo(22, new JsonArray(Item("A"), Item("B")), baselines: new JsonArray(Tier(4, 4, 1))), 36 },
        { Promo(23, new JsonArray(Item("A"), Item("B")), baselines: new JsonArray(Tier(4, 4, 10))), 30 },
    };

    [Theory]
    [MemberData(nameof(TiersUsedUpOnTheFirstLine))]
    public void ALineAfterTheLastTierKeepsItsValue(JsonObject promotion, double a)
    {
        AssertValues(CalcSale(new JsonArray(Line("A", 10, 4), Line("B", 10, 2)), promotion), a, 20);
    }

    [Fact]
    public void InactiveOutOfDateOutOfHoursAndOtherLocationPromotionsAreSkipped()
    {
        var items = new JsonArray(Item("A"));
        // DeepClone is needed because a JsonNode can belong to only one parent, and the same array
        // goes into five promotions.
        AssertValues(Calc(Promo(1, items.DeepClone().AsArray(), discountPerc: 10, active: false)), 20, 5);
        AssertValues(Calc(Promo(1, items.DeepClone().AsArray(), discountPerc: 10, endDate: DateTime.Today.AddDays(-1))), 20, 5);
        // With intervalEnd at midnight, today's window closed as it opened, so the promotion is
        // out of hours.
        AssertValues(Calc(Promo(1, items.DeepClone().AsArray(), discountPerc: 10, intervalEnd: "00:00:00")), 20, 5);
        // The sale is in L1, so a list of L2 skips the promotion and a list of L1 applies it.
        AssertValues(Calc(Promo(1, items.DeepClone().AsArray(), discountPerc: 10, locations: new JsonArray("L2"))), 20, 5);
        AssertValues(Calc(Promo(1, items.DeepClone().AsArray(), discountPerc: 10, locations: new JsonArray("L1"))), 18, 5);
    }

    [Fact]
    public void PromotionsRunInPriorityOrderAndAnItemIsCalculatedOnce()
    {
        // The expected values show the lower priority number runs first: with 10 % at priority 1,
        // A becomes 18 and the price of 7 no longer touches it; swapped, A becomes 2 x 7 = 14.
        AssertValues(Calc(Promo(24, new JsonArray(Item("A", valueX: 7)), priority: 2),
                          Promo(1, new JsonArray(Item("A")), discountPerc: 10, priority: 1)), 18, 5);
        AssertValues(Calc(Promo(24, new JsonArray(Item("A", valueX: 7)), priority: 1),
                          Promo(1, new JsonArray(Item("A")), discountPerc: 10, priority: 2)), 14, 5);
    }

    [Fact]
    public void ASaleWidePromotionEndsTheLoop()
    {
        // Had the progressive 50 % on B run, B would be 2; B staying at 4 from the sale-wide split
        // shows nothing ran after code 3.
        AssertValues(Calc(Promo(3, valueX: 20, discountValue: 5, priority: 1),
                          Promo(1, new JsonArray(Item("B")), discountPerc: 50, progressive: true, priority: 2)), 16, 4);
    }

    [Fact]
    public void AnUnknownCodeIsRefused()
    {
        var e = Assert.ThrowsAny<Exception>(() => Calc(Promo(99)));
        // The type is checked by name because the test does not reference the exception class
        // itself.
        Assert.Equal("InvalidPromotionConfiguration", e.GetType().Name);
    }
}

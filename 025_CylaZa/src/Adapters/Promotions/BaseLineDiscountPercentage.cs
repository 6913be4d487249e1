/*
 * Applies a tiered percentage discount (promotion code 19) to matching lines. Tiers come from
 * GetBaseLines for a counted quantity and are used up in order as lines are visited. Calculate
 * runs either one pass over all filtered lines or one pass per product group. ApplyItem shares the
 * tier list and the current tier with its caller by reference, so a line picks up the tier where
 * the previous line stopped.
 */
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;
using Bravanor.Promotions.Abstractions;

namespace CylaZa.Adapters.Promotions;

[Promotion(19, "[ Produtos por patamar ] Percentagem de desconto")]
public class BaseLineDiscountPercentage : BaseLineAbstract, IPromotionPort
{
    #region | Constructors |

    public BaseLineDiscountPercentage(Transaction transaction, PromotionConfig config) : base(transaction, config)
    {
    }

    #endregion

    #region | Private Methods |

    /// <summary>
    /// Rebuilds the line value after one whole tier. The unit price is recovered by adding back the
    /// running discount. Earlier units keep that price less the discount already given, the tier's
    /// units take (100 - Value)%, and later units stay at full price. E.g. Qty 5, Value 50, tier
    /// Qty 2 at 20: price 10, so 30 + 0 + 16 = 46, Discount grows by 4 and qtyRest drops to 3.
    /// </summary>
    private static void CalcValue(BaseLine baseLine, TransactionItem item, ref double discounts, ref double qtyRest)
    {
        var price = (item.Value + discounts) / item.Qty;

        var secondPart = price * (qtyRest - baseLine.Qty);
        var firstPart = price * (item.Qty - qtyRest) - discounts;
        var discPart = (price * baseLine.Qty) / 100 * (100 - baseLine.Value);

        var value = secondPart + firstPart + discPart;
        discounts += item.Value - value;
        item.Discount += item.Value - value;
        item.Value = Math.Round(value, 2);
        item.AlreadyCalc = true;
        qtyRest -= baseLine.Qty;
    }

    private Transaction CalculateNotGroupingByProduct(out bool changed)
    {
        changed = false;

        var items = _transaction.GetItemsFilterByItemsAndProgressive(_configuration);

        // One tier list, chosen from the total quantity of all filtered lines, is shared across
        // them.
        var baselines = GetBaseLines(items.SumTotalQty());

        if (baselines.Count == 0)
        {
            return _transaction!;
        }

        var baseline = baselines.First();

        foreach (var item in items)
        {
            ApplyItem(ref changed, baselines, ref baseline, item);
        }

        return _transaction!;
    }

    private Transaction CalculateGroupingByProduct(out bool changed)
    {
        changed = false;

        foreach (var itemTotal in GetGroupingList())
        {
            var baselines = GetBaseLines(itemTotal.Qty);

            if (baselines.Count == 0)
            {
                continue;
            }

            var baseline = baselines.First();

            var items = _transaction.GetItemsByIdAndProgressive(itemTotal.Code, _configuration.Progressive);

            foreach (var item in items)
            {
                ApplyItem(ref changed, baselines, ref baseline, item);
            }
        }

        return _transaction!;
    }

    /// <summary>
    /// Whole tiers that fit in what is left of the line go through CalcValue and are removed. A
    /// smaller leftover takes the next tier's percentage and is subtracted from that tier's Qty. A
    /// line smaller than the current tier is discounted as a whole. A line whose value is not above
    /// zero still uses up tier quantity.
    /// </summary>
    private void ApplyItem(ref bool changed, List<BaseLine> baselines, ref BaseLine baseline, TransactionItem item)
    {
        var restQty = item.Qty;
        double discounts = 0;

        if (baseline == null)
        {
            return;
        }

        if (restQty >= baseline.Qty)
        {
            while (baseline != null && restQty >= baseline.Qty)
            {
                CalcValue(baseline, item, ref discounts, ref restQty);
                changed = true;
                baselines.RemoveAt(0);
                baseline = null!;

                if (baselines.Count > 0)
                {
                    baseline = baselines.First();
                }
            }

            if (restQty == 0 || baseline == null)
            {
                return;
            }

            // Continuing the example with a next tier of Qty 4 at 10: the 3 remaining units lose
            // 10 × 3 × 10% = 3, so the value goes from 46 to 43 and the tier keeps Qty 1 for the
            // next line.
            if (item.Value > 0)
            {
                // The rest of the line takes the percentage on its undiscounted price.
                var discPrice = item.Value - (item.Value + discounts) / item.Qty * restQty / 100 * baseline.Value;

                item.Discount += item.Value - discPrice;
                item.Value = Math.Round(discPrice, 2);
                item.AlreadyCalc = true;
                changed = true;
            }

            baseline.Qty -= restQty;
        }
        else
        {
            if (item.Value > 0)
            {

                // E.g. Value 30 at 20 gives 30 / 100 × 80 = 24.
                var discPrice = item.Value / item.Qty / 100 * (100 - baseline.Value) * item.Qty;
                item.Discount += item.Value - discPrice;
                item.Value = Math.Round(discPrice, 2);
                item.AlreadyCalc = true;
                changed = true;
            }

            baseline.Qty -= item.Qty;
        }
    }

    #endregion

    #region | Interface |

    public Transaction Calculate(out bool changed)
    {
        if (_configuration.GroupByProduct)
        {
            return CalculateGroupingByProduct(out changed);
        }

        return CalculateNotGroupingByProduct(out changed);
    }

    public bool CanCalculate()
    {
        return _configuration.Code == 19 && _configuration.Items.Count > 0 && _configuration.Baselines.Count > 0;
    }

    #endregion
}

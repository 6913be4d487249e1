/*
 * Applies a tiered fixed-amount discount (promotion code 23): each tier's Value is one amount
 * spread over the units the tier covers. Lines are visited in order against tiers chosen from a
 * counted quantity, either for all filtered lines or per product group. CalcItem takes whole tiers
 * off a line and a proportional share of a partly covered tier, which then keeps the rest of its
 * amount and units. Rounding leaves remainders that the caller adds back to the line with the
 * largest quantity.
 */
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;
using Bravanor.Promotions.Abstractions;

namespace CylaZa.Adapters.Promotions;

[Promotion(23, "[ Produtos por patamar ] Desconto em valor")]
public class BaseLineDiscountValue : BaseLineAbstract, IPromotionPort
{
    #region | Constructors |

    public BaseLineDiscountValue(Transaction transaction, PromotionConfig config) : base(transaction, config)
    {
    }

    #endregion

    #region | Private Methods |

    /// <summary>
    /// The baseline passed in is overwritten with the list's first tier. Each full tier subtracts
    /// its whole Value. Remaining units, or the whole line if it is smaller than the tier, take
    /// Value / Qty each. E.g. tier Qty 3 Value 10 and a 2-unit line: share 6.6667, and the tier is
    /// left with Value 3.3333 and Qty 1.
    /// </summary>
    private void CalcItem(List<BaseLine> baselines, ref BaseLine baseline, TransactionItem item,
        ref double restDiscount, ref double restValue, ref bool changed)
    {
        if (baselines.Count == 0)
        {
            return;
        }

        baseline = baselines.First();
        var restQty = item.Qty;

        if (restQty >= baseline.Qty)
        {
            while (baseline != null && restQty >= baseline.Qty)
            {
                item.Discount += baseline.Value;
                item.Value -= baseline.Value;
                item.AlreadyCalc = true;
                changed = true;
                restQty -= baseline.Qty;

                baselines.RemoveAt(0);
                baseline = null!;

                if (baselines.Count > 0)
                {
                    baseline = baselines.First();
                }
            }

            // A line that ends exactly on a tier boundary returns here without the rounding below.
            if (restQty == 0 || baseline == null)
            {
                return;
            }
        }

        var share = baseline.Value / baseline.Qty * restQty;

        if (item.Value > 0)
        {
            var baselineValue = item.Value - share;

            item.Discount += item.Value - baselineValue;
            item.Value = baselineValue;
            item.AlreadyCalc = true;
            changed = true;
        }

        // The next line takes what is left of the tier.
        baseline.Value -= share;
        baseline.Qty -= restQty;

        // The rounding differences are summed across lines. In the example the first line adds
        // -0.0033 to restDiscount and a 1-unit second line adds +0.0033, so the tier's 10 splits
        // as 6.67 + 3.33.
        restDiscount += item.Discount - Math.Round(item.Discount, 2);
        item.Discount = Math.Round(item.Discount, 2);

        restValue += item.Value - Math.Round(item.Value, 2);
        item.Value = Math.Round(item.Value, 2);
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

            double restDiscount = 0;

            double restValue = 0;

            var items = _transaction.GetItemsByIdAndProgressive(itemTotal.Code, _configuration.Progressive);

            foreach (var item in items)
            {
                CalcItem(baselines, ref baseline, item, ref restDiscount, ref restValue, ref changed);
            }

            // Remainders go to the line with the largest Qty; since the sort is stable, ties keep
            // the first line in list order.
            var firstItem = items.OrderByDescending(item => item.Qty).FirstOrDefault();
            firstItem.Discount += Math.Round(restDiscount, 2);
            firstItem.Value += Math.Round(restValue, 2);
        }

        return _transaction!;
    }

    private Transaction CalculateNotGroupingByProduct(out bool changed)
    {
        changed = false;

        var items = _transaction.GetItemsFilterByItemsAndProgressive(_configuration);
        // All filtered lines share one tier list and one pair of rounding remainders.
        var baselines = GetBaseLines(items.SumTotalQty());

        if (baselines.Count == 0)
        {
            return _transaction!;
        }

        var baseline = baselines.First();

        double restDiscount = 0;

        double restValue = 0;

        foreach (var item in items)
        {
            CalcItem(baselines, ref baseline, item, ref restDiscount, ref restValue, ref changed);
        }

        var firstItem = items.OrderByDescending(item => item.Qty).FirstOrDefault();
        firstItem.Discount += Math.Round(restDiscount, 2);
        firstItem.Value += Math.Round(restValue, 2);

        return _transaction!;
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
        return _configuration.Code == 23 && _configuration.Items.Count > 0 && _configuration.Baselines.Count > 0;
    }

    #endregion
}

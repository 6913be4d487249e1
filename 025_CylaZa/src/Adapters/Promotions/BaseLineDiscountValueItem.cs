/*
 * Applies a tiered per-unit discount (promotion code 22): a tier's Value is taken off every unit
 * the tier covers. Lines are matched against tiers chosen from a counted quantity, either all
 * filtered lines against one list or one list per product group. ApplyItem shares the tier list
 * and current tier by reference, so a line continues the tier where the previous line stopped.
 */
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;
using Bravanor.Promotions.Abstractions;

namespace CylaZa.Adapters.Promotions;

[Promotion(22, "[ Produtos por patamar ] Desconto em valor por item")]
public class BaseLineDiscountValueItem : BaseLineAbstract, IPromotionPort
{
    #region | Constructors |

    public BaseLineDiscountValueItem(Transaction transaction, PromotionConfig config) : base(transaction, config)
    {
    }

    #endregion

    #region | Private Methods |

    /// <summary>
    /// A whole tier takes Qty × Value off the line. E.g. 2 units at 1.5 removes 3. The new value is
    /// rounded to two decimals, while Discount receives the unrounded amount.
    /// </summary>
    private static void CalcValue(BaseLine baseLine, TransactionItem item, ref double discounts, ref double qtyRest)
    {
        discounts += baseLine.Qty * baseLine.Value;
        item.Discount += baseLine.Qty * baseLine.Value;
        item.Value = Math.Round(item.Value - (baseLine.Qty * baseLine.Value), 2);
        item.AlreadyCalc = true;
        qtyRest -= baseLine.Qty;
    }

    private Transaction CalculateNotGroupingByProduct(out bool changed)
    {
        changed = false;

        var items = _transaction.GetItemsFilterByItemsAndProgressive(_configuration);

        // Tiers are picked from the total quantity of all filtered lines.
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
    /// Whole tiers that fit in the line are applied and removed. The units left over, or all units
    /// if the line is smaller than the current tier, take that tier's Value each and are subtracted
    /// from its Qty. E.g. a tier of Qty 4 at 0.5 with 3 units left: 1.5 comes off and the tier
    /// keeps Qty 1.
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

            // Stops when the line is fully covered or no tiers remain.
            if (restQty == 0 || baseline == null)
            {
                return;
            }
        }

        // A line whose value is not above zero gets no discount but still uses up tier quantity.
        if (item.Value > 0)
        {
            var value = item.Value - (baseline.Value * restQty);

            item.Discount += item.Value - value;
            item.Value = Math.Round(value, 2);
            item.AlreadyCalc = true;
            changed = true;
        }

        baseline.Qty -= restQty;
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
        // Applies only to promotion code 22 with products and tiers configured.
        return _configuration.Code == 22 && _configuration.Items.Count > 0 && _configuration.Baselines.Count > 0;
    }

    #endregion
}

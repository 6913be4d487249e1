/*
 * Reprices transaction items at fixed tier prices, changing the items in place and returning the
 * same transaction. Tiers are fetched for a total quantity and used up in order across the items,
 * so each unit is priced by the tier it falls into. Calculate either shares one tier list across
 * all filtered items or builds a separate list per product code. The tier list and the current
 * tier pass by reference through ApplyItem, so item order decides which units get which tier.
 */
using Bravanor.Promotions.Abstractions;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions;

/// <summary>
/// NxM - O cliente ao comprar pelo menos N artigos aplicamos o patamar de preço fixo
/// </summary>
[Promotion(20, "[ Produtos por patamar ] Preço fixo")]
public class BaseLineFixedPrice(Transaction transaction, PromotionConfig config) : BaseLineAbstract(transaction, config), IPromotionPort
{
    /// <summary>
    /// Prices one tier that this item covers completely. unitPrice adds back the discount already
    /// taken to recover the original unit price. Units beyond this tier stay at that price, units
    /// priced by earlier tiers keep their discount, and this tier's units cost the lower of the
    /// tier price and the unit price. Example: an item of Qty 5 and Value 50 with a tier of 2 at 8
    /// gives 30 + 0 + 16 = 46, so discountAcum becomes 4 and qtyRest becomes 3.
    /// </summary>
    private void CalcValue(BaseLine baseline, TransactionItem item, ref double discountAcum, ref double qtyRest)
    {
        var unitPrice = (item.Value + discountAcum) / item.Qty;
        var valueForBaselineQty = unitPrice * (qtyRest - baseline.Qty);
        var restToDiscount = unitPrice * (item.Qty - qtyRest) - discountAcum;
        var valueBaselineQty = baseline.Value < unitPrice ? baseline.Value * baseline.Qty : unitPrice * baseline.Qty;
        var itemValue = valueForBaselineQty + restToDiscount + valueBaselineQty;

        discountAcum += item.Value - itemValue;
        item.Value = Math.Round(itemValue, 2);
        item.Price = _configuration.TaxIncluded ? baseline.Value : item.Price;
        item.PriceNet = _configuration.TaxIncluded ? item.PriceNet : baseline.Value;
        item.AlreadyCalc = true;
        qtyRest -= baseline.Qty;
    }
    
    private Transaction CalculateNotGroupingByProduct(out bool changed)
    {
        changed = false;
        var items = _transaction.GetItemsFilterByItemsAndProgressive(_configuration);
        // Tiers come from the summed quantity of all filtered items, so one tier sequence runs
        // across every item.
        var baselines = GetBaseLines(items.SumTotalQty());

        if (baselines.Count == 0)
        {
            return _transaction;
        }
        
        var current = baselines.First();

        foreach (var item in items)
        {
            ApplyItem(ref changed, baselines, ref current, item);
        }

        return _transaction;
    }
    
    private Transaction CalculateGroupingByProduct(out bool changed)
    {
        changed = false;

        foreach (var transactionItem in GetGroupingList())
        {
            // Each product gets its own tiers, based on that product's grouped quantity.
            var baselines = GetBaseLines(transactionItem.Qty);
            
            if (baselines.Count == 0)
            {
                continue;
            }
            
            var current = baselines.First();
            var inSequences = _transaction.GetItemsByIdAndProgressive(transactionItem.Code, _configuration.Progressive);

            foreach (var item in inSequences)
            {
                ApplyItem(ref changed, baselines, ref current, item);
            }
        }

        return _transaction;
    }

    /// <summary>
    /// Prices one item from the tiers. Removed tiers and reduced tier quantities carry over to the
    /// next item, because the list and the current tier are shared.
    /// </summary>
    private void ApplyItem(ref bool changed, List<BaseLine> baselines, ref BaseLine baseline, TransactionItem item)
    {
        double discountAcum = 0;
        var qtyRest = item.Qty;

        if (baseline == null)
        {
            return;
        }

        if (qtyRest >= baseline.Qty)
        {
            while (baseline != null && qtyRest >= baseline.Qty)
            {
                CalcValue(baseline, item, ref discountAcum, ref qtyRest);
                changed = true;
                baselines.RemoveAt(0);
                baseline = null;

                if (baselines.Count > 0)
                {
                    baseline = baselines.First();
                }
            }

            if (qtyRest == 0 || baseline == null)
            {
                return;
            }
            
            // Leftover units take the next tier's price and the other units keep their current
            // value. Continuing the example with a tier of 4 at 7: 21 + 46 - 10*3 = 37, and that
            // tier keeps 1 unit.
            var itemValue = baseline.Value * qtyRest + item.Value - (item.Value + discountAcum) / item.Qty * qtyRest;
            item.Value = Math.Round(itemValue, 2);
            item.Price = _configuration.TaxIncluded ? Math.Round(itemValue / item.Qty, 2) : item.Price;
            item.PriceNet = _configuration.TaxIncluded ? item.PriceNet : Math.Round(itemValue / item.Qty, 2);
            item.AlreadyCalc = true;
            changed = true;
            baseline.Qty -= qtyRest;
            return;
        }
            
        // The item fits inside the current tier, so all its units take the tier price and the tier
        // shrinks by the item's quantity.
        var value = baseline.Value * item.Qty;
        item.Value = Math.Round(value, 2);
        item.Price = _configuration.TaxIncluded ? baseline.Value : item.Price;
        item.PriceNet = _configuration.TaxIncluded ? item.PriceNet : baseline.Value;
        item.AlreadyCalc = true;
        changed = true;
        baseline.Qty -= item.Qty;
    }

    public Transaction Calculate(out bool changed)
    {
        if (_configuration.GroupByProduct)
        {
            return CalculateGroupingByProduct(out changed);
        }
        
        return CalculateNotGroupingByProduct(out changed);
    }
    
   /// <summary>
   /// Code 20 matches the id in the Promotion attribute.
   /// </summary>
   public bool CanCalculate() => _configuration is { Code: 20, Items.Count: > 0, Baselines.Count: > 0 };
}

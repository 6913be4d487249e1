/*
 * Applies a percentage discount to each unit that belongs to a complete group of QtyX units among
 * the items selected by family and progressive. Calculate treats all selected items as one pool
 * sorted by ascending price. When GroupByProduct is set, it instead builds one pool per item code.
 * ApplyPromotion walks each pool, swaps every discounted line in _transaction.Items for a modified
 * clone and sets changed.
 */
using System;
using System.Linq;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions;

/// <summary>
/// Desconto Percentual (Por cada X artigos comprados obtenha X% desconto)
/// </summary>
[Promotion((int)ECodPromotion.EachQtyItemsPurchasedDiscountPercEachItem,
    "[ Para cada grupo de artigos comprados ] % de desconto: por cada X produtos comprados obtenha Y% desconto")]
public class EachQtyItemsPurchasedDiscountPercEachItem : IPromotionPort
{
    private readonly PromotionConfig _configuration;
    private readonly Transaction _transaction;

    public EachQtyItemsPurchasedDiscountPercEachItem(Transaction transaction, PromotionConfig config)
    {
        _transaction = transaction;
        _configuration = config;
    }

    private void ApplyPromotion(System.Collections.Generic.List<TransactionItem> filterList, ref bool changed)
    {
        var filterListQty = filterList.SumTotalQty();
        // Pools below QtyX get nothing. Otherwise the next step cuts the quantity to a whole
        // multiple of QtyX, so 7 units with QtyX 3 leave 6 to discount and the seventh pays full
        // price.
        if (filterListQty < _configuration.QtyX) return;

        // Modulo
        filterListQty = filterListQty - filterListQty % _configuration.QtyX;
        // Collects the part of the partial-line discount that is lost to two-decimal rounding.
        double errorRounding = 0;
        foreach (var item in filterList)
        {
            try
            {
                double ptAplic = 0;
                var newItem = item.Clone();
                // A line whose whole quantity still fits in the remaining count is discounted in
                // full, without rounding. For example, 10% on Value 10 adds 1 to Discount and
                // leaves 9.
                if (item.Qty <= filterListQty)
                {
                    ptAplic = (item.Value / 100) * _configuration.DiscountPerc;

                    newItem.Discount += ptAplic;
                    newItem.Value -= ptAplic;
                    newItem.AlreadyCalc = true;
                    changed = true;

                    _transaction.Items[_transaction.Items.IndexOf(item)] = newItem;

                    filterListQty -= item.Qty;
                    continue;
                }

                // Otherwise only the remaining units of this line are discounted, at its unit
                // value. Value 30 over 3 units with 2 left at 10% gives 30/3*2/100*10 = 2, and the
                // loop then ends because the count is used up.
                if (filterListQty == 0) break;
                ptAplic = item.Value / item.Qty * filterListQty / 100 * _configuration.DiscountPerc;
                errorRounding += ptAplic - Math.Round(ptAplic, 2);
                ptAplic = Math.Round(ptAplic, 2);
                newItem.Discount += ptAplic;
                newItem.Value -= ptAplic;
                newItem.Value = Math.Round(newItem.Value, 2);
                newItem.AlreadyCalc = true;
                changed = true;

                _transaction.Items[_transaction.Items.IndexOf(item)] = newItem;

                filterListQty = 0;
                break;
            }
            finally
            {
                // Runs on every exit from an iteration, including continue and break. It acts only
                // when the current item is the last list entry, folding the collected rounding
                // remainder into that entry's Discount and Value.
                if (item == filterList.Last())
                {
                    filterList.Last().Discount = Math.Round(filterList.Last().Discount + errorRounding, 2);
                    filterList.Last().Value = Math.Round(filterList.Last().Value - errorRounding, 2);
                }
            }
        }
    }

    public Transaction Calculate(out bool changed)
    {
        changed = false;
        // In GroupByProduct mode this selection only decides which codes take part, because each
        // pass re-reads the items by code and progressive.
        var filterList = _transaction.GetItemsFilterByItemsFamiliesAndProgressive(_configuration);

        if (!_configuration.GroupByProduct)
        {
            // Ascending price order discounts the cheapest lines first, so the units left outside
            // the last group are the most expensive ones.
            ApplyPromotion(filterList.SortByPriceAsc(_configuration.TaxIncluded), ref changed);

            return _transaction;
        }


        foreach (var item in filterList.GroupByItemidAndSumQty())
            ApplyPromotion(_transaction.GetItemsByIdAndProgressive(item.Code, _configuration.Progressive), ref changed);

        return _transaction;
    }

    public bool CanCalculate()
    {
        // QtyX above 1 keeps the modulus and group logic away from zero, and DiscountPerc must lie
        // above 0 and at most 100.
        return (_configuration.Code == (int)ECodPromotion.EachQtyItemsPurchasedDiscountPercEachItem
                && _configuration.DiscountPerc > 0 && _configuration.DiscountPerc <= 100
                && _configuration.QtyX > 1
                && _configuration.Items.Count > 0);
    }
}

/*
 * Charges ValueX per unit for each unit that falls in a complete group of QtyX among the items
 * selected by item and progressive. Without GroupByProduct, the whole selection is sorted by
 * ascending price and handled as one pool. With it, each item code's lines are handled using that
 * code's summed quantity. ApplyPromotion reprices whole lines while they fit in the remaining
 * count. It then reprices part of the line where the count runs out and stops, replacing each
 * changed line in _transaction.Items with a modified clone.
 */
using System;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions;

/// <summary>
/// Preço Fixo Por cada X artigos comprados Preço igual a N
/// </summary>
[Promotion((int)ECodPromotion.EachQtyItemsPurchasedFixedPriceEachItem,
    "[ Para cada grupo de artigos comprados ] Preço fixo: por cada X produtos o preço é igual a Y€")]
public class EachQtyItemsPurchasedFixedPriceEachItem : IPromotionPort
{
    private readonly PromotionConfig _configuration;
    private readonly Transaction _transaction;

    public EachQtyItemsPurchasedFixedPriceEachItem(Transaction transaction, PromotionConfig config)
    {
        _transaction = transaction;
        _configuration = config;
    }

    private void ApplyPromotion(System.Collections.Generic.List<TransactionItem> filterList, double itemsCount, ref bool changed)
    {
        // The count is cut to a whole multiple of QtyX, so 7 units with QtyX 3 leave 6 to reprice.
        if (itemsCount < _configuration.QtyX) return;

        // Modulo
        itemsCount -= itemsCount % _configuration.QtyX;

        foreach (var item in filterList)
            if (item.Qty > itemsCount)
            {
                if (itemsCount == 0) break;

                // The line is repriced only when ValueX is below its unit value. Trace with ValueX
                // 2, 2 units left and a line of 3 worth 15: 2*2 + 5*1 = 9, so Price or PriceNet
                // becomes 3.
                if ((_configuration.ValueX < item.Value / item.Qty))
                {
                    var newItem = item.Clone();
                    double totalPrice1 = _configuration.ValueX * itemsCount;
                    double totalPrice2 = newItem.Value / newItem.Qty * (newItem.Qty - itemsCount);
                    var ptAplic = totalPrice2 + totalPrice1;
                    newItem.Value = ptAplic;
                    newItem.Value = Math.Round(newItem.Value, 2);
                    newItem.Price = _configuration.TaxIncluded ? Math.Round(newItem.Value / item.Qty, 2) : newItem.Price;
                    newItem.PriceNet = _configuration.TaxIncluded ? newItem.PriceNet : Math.Round(newItem.Value / item.Qty, 2);
                    newItem.AlreadyCalc = true;
                    changed = true;

                    _transaction.Items[_transaction.Items.IndexOf(item)] = newItem;
                }

                itemsCount = 0;
                break;
            }
            else
            {
                // A line that fits entirely costs ValueX per unit, capped at its current Value so
                // it never rises, and Price and PriceNet are left as they were. With ValueX 2 and
                // 4 units worth 12, the Value becomes 8 and 2 of 6 units remain.
                var price = Math.Round(_configuration.ValueX * item.Qty, 2);
                if (price > item.Value) price = item.Value;
                
                var newItem = item.Clone();
                newItem.Value = price;
                newItem.AlreadyCalc = true;
                changed = true;

                _transaction.Items[_transaction.Items.IndexOf(item)] = newItem;
                itemsCount -= item.Qty;
            }
    }

    public Transaction Calculate(out bool changed)
    {
        changed = false;

        if (!_configuration.GroupByProduct)
        {
            // Ascending price order means the cheapest units are repriced and those left outside a
            // group are the most expensive.
            var filterList = _transaction.GetItemsFilterByItemsAndProgressive(_configuration).SortByPriceAsc(_configuration.TaxIncluded);
            var filterListQty = filterList.SumTotalQty();
            ApplyPromotion(filterList, filterListQty, ref changed);

            return _transaction;
        }

        foreach (var item in _transaction.GetGroupingListFilterItemsAndProgressive(_configuration))
            ApplyPromotion(_transaction.GetItemsByIdAndProgressive(item.Code, _configuration.Progressive), item.Qty, ref changed);

        return _transaction;
    }

    public bool CanCalculate()
    {
        return _configuration.Code == (int)ECodPromotion.EachQtyItemsPurchasedFixedPriceEachItem
               && _configuration.ValueX > 0
               && _configuration.QtyX > 1
               && _configuration.Items.Count > 0;
    }
}

/*
 * Gives a fixed DiscountValue off for every complete group of QtyX units among the items selected
 * by item and progressive. It works either across the whole selection or, with GroupByProduct, per
 * item code using that code's summed quantity. ApplyPromotion carries unit counts from line to
 * line. It books each discount on the line that completes a group and replaces that line in
 * _transaction.Items with a modified clone.
 */
using System;
using System.Collections.Generic;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions;

/// <summary>
/// Valor fixo de desconto Por cada X artigos comprados (Na compra do Xº, Yº ou Zº produto obtenha N€ de desconto)
/// </summary>
[Promotion((int)ECodPromotion.EachQtyItemsPurchasedDiscountValue,
    "[ Por cada numero de artigos comprados ] Valor fixo de desconto: na compra do Xº, Yº ou Zº produto obtenha N€ desconto\r\n   ")]
public class EachQtyItemsPurchasedDiscountValue : IPromotionPort
{
    private readonly PromotionConfig _configuration;
    private readonly Transaction _transaction;

    public EachQtyItemsPurchasedDiscountValue(Transaction transaction, PromotionConfig config)
    {
        _transaction = transaction;
        _configuration = config;
    }

    private void ApplyPromotion(List<TransactionItem> filterList, double discountItemsCount, ref bool changed)
    {
        // The count becomes the number of complete groups, which is the number of discounts to
        // hand out: 7 units with QtyX 3 give 2.
        if (discountItemsCount < _configuration.QtyX) return;
        // Para no calculo final não sobrar.
        discountItemsCount = Math.Truncate(discountItemsCount / _configuration.QtyX);
        double aplicCount = 0;
        double countQtyRestant = 0;
        foreach (var item in filterList)
        {
            // Stops once as many discounts as there are complete groups have been given.
            if (discountItemsCount == aplicCount) break;

            // Units from a line that does not complete a group are carried forward to the next
            // line rather than discounted.
            if (countQtyRestant + item.Qty < _configuration.QtyX)
            {
                countQtyRestant += item.Qty;
                continue;
            }

            // Trace with QtyX 3, DiscountValue 2, and lines of 2 units and of 5 units worth 20.
            // The first line carries 2. The second closes (2+5)/3 = 2 groups, takes 4 off to leave
            // 16, and carries 7 % 3 = 1.
            var aplic = Math.Truncate((countQtyRestant + item.Qty) / _configuration.QtyX);
            // The discount is capped at the line's Value, so the line never goes below zero.
            var ptAplic = _configuration.DiscountValue * aplic > item.Value ? item.Value : _configuration.DiscountValue * aplic;
            countQtyRestant = (countQtyRestant + item.Qty) % _configuration.QtyX;

            var newItem = item.Clone();
            newItem.Discount += ptAplic;
            newItem.Value -= ptAplic;
            newItem.Value = Math.Round(newItem.Value, 2);
            newItem.AlreadyCalc = true;

            changed = true;

            _transaction.Items[_transaction.Items.IndexOf(item)] = newItem;
            aplicCount += aplic;
        }
    }

    public Transaction Calculate(out bool changed)
    {
        changed = false;

        if (!_configuration.GroupByProduct)
        {
            var filterList = _transaction.GetItemsFilterByItemsAndProgressive(_configuration);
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
        // QtyX above 1 keeps the divisions by QtyX away from zero.
        return _configuration.Code == (int)ECodPromotion.EachQtyItemsPurchasedDiscountValue
               && _configuration.DiscountValue > 0
               && _configuration.QtyX > 1
               && _configuration.Items.Count > 0;
    }
}

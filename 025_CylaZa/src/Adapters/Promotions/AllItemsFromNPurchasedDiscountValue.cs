/*
 * Takes a fixed amount off each unit of matching transaction lines beyond the first QtyX units,
 * optionally limited to QtyY discounted units. Calculate does the same threshold walk as the
 * percentage variant, over lines from GetItemsFilterByItemsAndProgressive. GiveItemDiscount
 * rewrites the Value and Discount of each line it touches in place.
 */
using System;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;
using Bravanor.Promotions.Adapters;

namespace CylaZa.Adapters.Promotions;

[Promotion(17, "[ Todos os produtos a partir de numero de artigos comprados ] Valor fixo de desconto")]
public class AllItemsFromNPurchasedDiscountValue : IPromotionPort
{
    #region Constructor

    private readonly Transaction _transaction;
    private readonly PromotionConfig _configuration;

    public AllItemsFromNPurchasedDiscountValue(Transaction transaction, PromotionConfig config)
    {
        _transaction = transaction;
        _configuration = config;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Example: Value 30, Qty 3, qty 2 and DiscountValue 4 give a unit value of 10 and a newValue
    /// of 10*1 + 6*2 = 22, so Discount rises by 8 and Value becomes 22. With a positive
    /// DiscountValue, newValue reaches item.Value only when qty is zero or less, and that case
    /// returns without marking the line.
    /// </summary>
    private void GiveItemDiscount(TransactionItem item, double qty)
    {
        if (item.Value == 0)
        {
            Logger.Instance.Log(17,$"Item {item.Code} com valor 0 (Ignorado).");
            return; // Itens com valor 0 não recebem desconto                
        }

        var unitaryValue = item.Value / item.Qty;

        var newValue = unitaryValue * (item.Qty - qty);

        newValue += (unitaryValue - _configuration.DiscountValue) * qty;
        if (newValue >= item.Value)
            return; // Não deve dar desconto negativo 

        item.Discount = item.Discount + Math.Round(item.Value - newValue, 2);
        item.Value = Math.Round(newValue, 2);

        item.AlreadyCalc = true;
    }

    #endregion

    #region Internal Methods

    public Transaction Calculate(out bool changed)
    {
        changed = false;

        var items = _transaction.GetItemsFilterByItemsAndProgressive(_configuration);

        var totalQty = items.SumTotalQty();

        // Lines are only touched when the matching quantity strictly exceeds QtyX.
        if (totalQty <= _configuration.QtyX)
            return _transaction;

        double count = 0;
        double discounted = 0;

        foreach (var item in items)
        {
            // Lines that fit inside the first QtyX units only add to count, so the order of items
            // decides which units stay at full price.
            if (count + item.Qty <= _configuration.QtyX)
            {
                count += item.Qty;
                continue;
            }

            // QtyY 0 means no cap. Reaching exactly QtyY discounted units ends the walk, and
            // changed keeps its value.
            if (_configuration.QtyY > 0 && discounted == _configuration.QtyY)
                return _transaction;

            var tmp = item.Qty;
            if ((_configuration.QtyY > 0 && _configuration.QtyY > item.Qty - (_configuration.QtyX - count)) ||
                _configuration.QtyY == 0)
                tmp = item.Qty - (_configuration.QtyX - count);

            // Example: with QtyY 2 and one unit already discounted, a line offering 3 units is cut
            // to 2 - 1 = 1.
            if (_configuration.QtyY > 0 && discounted + tmp > _configuration.QtyY)
                tmp = _configuration.QtyY - discounted;

            GiveItemDiscount(item, tmp);
            changed = true;
            discounted += tmp;

            // Pinning count at QtyX makes every later line eligible from its first unit.
            if (count < _configuration.QtyX)
                count = _configuration.QtyX;
        }

        return _transaction;
    }

    /// <summary>
    /// Requires code 17, a positive DiscountValue, a non-negative QtyX and at least one configured
    /// item.
    /// </summary>
    public bool CanCalculate()
    {
        return _configuration.Code == 17 && 
               _configuration.DiscountValue > 0 &&
               _configuration.QtyX >= 0 && 
               _configuration.Items.Count > 0;
    }

    #endregion
}

/*
 * Applies a percentage discount to the units of matching transaction lines that come after the
 * first QtyX units, optionally limited to QtyY discounted units. Calculate walks the filtered
 * lines in order, so earlier lines fill the threshold first. It hands each quantity beyond the
 * threshold to GiveItemDiscount, which rewrites the line's Value and Discount in place.
 * CanCalculate checks the configuration, but Calculate does not call it.
 */
using System;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;
using Bravanor.Promotions.Adapters;

namespace CylaZa.Adapters.Promotions;

[Promotion(16, "[ Todos os produtos a partir de numero de artigos comprados ] Percentagem de desconto")]
public class AllItemsFromNPurchasedDiscountPerc : IPromotionPort
{
    #region Constructor

    private readonly Transaction _transaction;
    private readonly PromotionConfig _configuration;

    public AllItemsFromNPurchasedDiscountPerc(Transaction transaction, PromotionConfig config)
    {
        _transaction = transaction;
        _configuration = config;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Value is treated as the line total, so Value / Qty is the unit value, and only qty units get
    /// the percentage off. Example: Value 30, Qty 3, qty 1 and DiscountPerc 20 give 10*2 +
    /// 10*1/100*80 = 28, so Discount grows by 2 and Value becomes 28.
    /// </summary>
    private void GiveItemDiscount(TransactionItem item, double qty)
    {
        if (item.Value == 0)
        {
            Logger.Instance.Log(16,$"Item {item.Code} com valor 0 (Ignorado).");
            return; // Itens com valor 0 não recebem desconto                
        }

        var newValue = (item.Value / item.Qty * (item.Qty - qty)) + ((item.Value / item.Qty * qty) / 100 * (100 - _configuration.DiscountPerc));
        item.Discount += item.Value - newValue;
        Logger.Instance.Log(16,$"Item {item.Code}. Desconto de {item.Value - newValue}.");
        item.Value = Math.Round(newValue, 2);

        item.AlreadyCalc = true;
    }

    #endregion

    #region Internal Methods

    public Transaction Calculate(out bool changed)
    {
        changed = false;

        var items = _transaction.GetFilterAll(_configuration);

        Logger.Instance.Log(16,$"{items.Count} de {_transaction.Items.Count} estão em promoção.");

        var totalQty = items.SumTotalQty();

        Logger.Instance.Log(16,$"Qtd. mínima: {_configuration.QtyX}. Qtd atual: {totalQty}.");

        // The promotion needs strictly more than QtyX matching units. With QtyX 3, exactly three
        // units leave the transaction untouched and changed false.
        if (totalQty <= _configuration.QtyX) 
            return _transaction;

        double count = 0;
        double discounted = 0;

        // Example with QtyX 3, QtyY 0 and line quantities 2, 2, 1: the first line only raises
        // count to 2. The second crosses the threshold and gets 2-(3-2)=1 unit discounted. Count
        // is then pinned at 3, so the third line has its whole unit discounted.
        foreach (var item in items)
        {
            if (count + item.Qty <= _configuration.QtyX)
            {
                count += item.Qty;
                continue;
            }

            // QtyY 0 means no cap. Once exactly QtyY units are discounted, the remaining lines are
            // left alone and changed keeps its value.
            if (_configuration.QtyY > 0 && discounted == _configuration.QtyY)
            {
                Logger.Instance.Log(16,$"Qtd. máxima: {_configuration.QtyY} atingida.");
                return _transaction;
            }

            var tmp = item.Qty;
            // Normally only the part of the line beyond the threshold is discounted. When QtyY is
            // positive but not larger than that part, tmp stays the whole line and the next check
            // cuts it to QtyY - discounted.
            if (_configuration.QtyY > 0 && _configuration.QtyY > item.Qty - (_configuration.QtyX - count) ||
                _configuration.QtyY == 0)
                tmp = item.Qty - (_configuration.QtyX - count);

            if (_configuration.QtyY > 0 && discounted + tmp > _configuration.QtyY)
                tmp = _configuration.QtyY - discounted;

            GiveItemDiscount(item, tmp);
            changed = true;
            discounted += tmp;

            // After the first crossing, QtyX - count is 0, so every later line is discounted from
            // its first unit.
            if (count < _configuration.QtyX)
                count = _configuration.QtyX;
        }            

        return _transaction;
    }

    /// <summary>
    /// Requires code 16, a percentage in (0, 100], a non-negative QtyX and at least one configured
    /// item.
    /// </summary>
    public bool CanCalculate()
    {
        return _configuration.Code == 16 && 
               _configuration.DiscountPerc > 0 &&
               _configuration.DiscountPerc <= 100 && 
               _configuration.QtyX >= 0 && 
               _configuration.Items.Count > 0;
    }

    #endregion
}

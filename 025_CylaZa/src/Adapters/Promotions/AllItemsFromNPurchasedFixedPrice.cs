/*
 * Reprices units of matching transaction lines beyond the first QtyX units to the fixed unit price
 * ValueX, optionally limited to QtyY repriced units. Calculate does the threshold walk over lines
 * from GetItemsFilterByItemsAndProgressive. It passes each quantity beyond the threshold to
 * GiveItemDiscount, which rewrites the line's Value and its Price or PriceNet in place.
 */
using System;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;
using Bravanor.Promotions.Adapters;

namespace CylaZa.Adapters.Promotions;

[Promotion(18, "[ Todos os produtos a partir de numero de artigos comprados ] Preço fixo")]
public class AllItemsFromNPurchasedFixedPrice : IPromotionPort
{
    #region Constructor

    private readonly Transaction _transaction;
    private readonly PromotionConfig _configuration;

    public AllItemsFromNPurchasedFixedPrice(Transaction transaction, PromotionConfig config)
    {
        _transaction = transaction;
        _configuration = config;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Example: Value 30, Qty 3, qty 2 and ValueX 6 give 10*1 + 6*2 = 22 as the new Value, and the
    /// remaining unit keeps its old unit value of 10.
    /// </summary>
    private void GiveItemDiscount(TransactionItem item, double qty)
    {
        if (item.Value == 0)
        {
            Logger.Instance.Log(18, $"Item {item.Code} com valor 0 (Ignorado).");
            return; // Itens com valor 0 não recebem desconto                
        }

        // A line whose unit price is already at or below ValueX is not repriced.
        if (item.Value / item.Qty <= _configuration.ValueX)
            return;

        var newValue = (item.Value / item.Qty * (item.Qty - qty)) ;
        newValue += _configuration.ValueX * qty;

        // TaxIncluded decides which price field carries ValueX: Price when true, PriceNet when
        // false. The other field keeps its value.
        item.Price = _configuration.TaxIncluded ? _configuration.ValueX : item.Price;
        item.PriceNet = _configuration.TaxIncluded ? item.PriceNet : _configuration.ValueX;


        // Discount is not updated here.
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

        // Repricing needs strictly more than QtyX matching units.
        if (totalQty <= _configuration.QtyX)
            return _transaction;

        double count = 0;
        double discounted = 0;

        foreach (var item in items)
        {
            // Lines that fit inside the first QtyX units only add to count, so the order of items
            // decides which units keep their price.
            if (count + item.Qty <= _configuration.QtyX)
            {
                count += item.Qty;
                continue;
            }

            // QtyY 0 means no cap. Reaching exactly QtyY repriced units ends the walk early.
            if (_configuration.QtyY > 0 && discounted == _configuration.QtyY)
                return _transaction;

            var tmp = item.Qty;
            // When QtyY is positive but not above the part of the line beyond the threshold, tmp
            // stays the whole line and the next check lowers it to QtyY - discounted.
            if ((_configuration.QtyY > 0 && _configuration.QtyY > item.Qty - (_configuration.QtyX - count)) ||
                _configuration.QtyY == 0)
                tmp = item.Qty - (_configuration.QtyX - count);

            if (_configuration.QtyY > 0 && discounted + tmp > _configuration.QtyY)
                tmp = _configuration.QtyY - discounted;

            GiveItemDiscount(item, tmp);
            changed = true;
            discounted += tmp;

            // From here on QtyX - count is 0, so each later line is repriced from its first unit.
            if (count < _configuration.QtyX)
                count = _configuration.QtyX;
        }

        return _transaction;
    }

    public bool CanCalculate() 
    {
        // Requires code 18, a positive ValueX, a non-negative QtyX and at least one configured
        // item.
        return _configuration.Code == 18 && 
               _configuration.ValueX > 0 && 
               _configuration.QtyX >= 0 &&
               _configuration.Items.Count > 0;
    }

    #endregion
}

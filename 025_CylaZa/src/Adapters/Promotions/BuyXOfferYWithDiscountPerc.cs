/*
 * Gives a percentage discount on one unit of a qualifying line once enough units of the configured
 * items are bought. Calculate chooses the candidate lines. Without grouping it uses the whole
 * filtered list, sorted by ascending price. With GroupByProduct it takes each product's lines in
 * turn. ApplyPromotion then changes the first line with a positive value in place and sets
 * changed.
 */
using System;
using System.Collections.Generic;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions
{
    [Promotion(21, "[ Compre X Leve Y ] Compra de X Leve Y Mais Barato com Z% Desconto")]
    public class BuyXOfferYWithDiscountPerc : IPromotionPort
    {
        private readonly Transaction _transaction = null!;
        private readonly PromotionConfig _configuration = null!;

        public BuyXOfferYWithDiscountPerc(Transaction transaction, PromotionConfig config) { _transaction = transaction; 
            _configuration = config; }

        /// <summary>
        /// Returns the first line whose Value is above zero, or null for an empty list or one where
        /// every line is at zero or below.
        /// </summary>
        private static TransactionItem? GetFirstGreaterThanZero(List<TransactionItem> list)
        {
            for (int x = 0; x < list.Count; x++)
            {
                TransactionItem item = list[x];
                if (item.Value > 0)
                {
                    return item;
                }
            }
            return null;
        }

        private void ApplyPromotion(List<TransactionItem> filterList, ref bool changed)
        {
            // The threshold compares QtyX with the total units summed across all lines, not with
            // any single line.
            if (filterList.SumTotalQty() >= _configuration.QtyX)
            {
                var first = GetFirstGreaterThanZero(filterList);
                if (first == null) return;
                // The discount is the unit price times the percentage, rounded to two decimals:
                // Value 10, Qty 2 and DiscountPerc 50 give 10 / 2 / 100 * 50 = 2.5.
                double d = Math.Round((first.Value / first.Qty / 100 * _configuration.DiscountPerc), 2);
                first.Discount += d;
                first.Value -= d;
                first.AlreadyCalc = true;
                changed = true;
            }
        }

        public Transaction Calculate(out bool changed)
        {
            changed = false;

            if (!_configuration.GroupByProduct)
            {
                //sem agrupamento apenas pego a lista geral
                var filterList = _transaction.GetItemsFilterByItemsAndProgressive(_configuration).SortByPriceAsc(_transaction.TaxIncluded);
                ApplyPromotion(filterList, ref changed);
                return _transaction;
            }

            //com agrupamento preciso buscar cada produto
            var itemsGrouped= _transaction.GetGroupingListFilterItemsAndProgressive(_configuration);
            foreach (var item in itemsGrouped)
            {
                ApplyPromotion(_transaction.GetItemsByIdAndProgressive(item.Code, _configuration.Progressive), ref changed);

            }

            return _transaction;
        }

        /// <summary>
        /// Requires code 21, a percentage in (0, 100], QtyX above 1 and at least two configured
        /// items.
        /// </summary>
        public bool CanCalculate()
        {
            return _configuration.Code == 21 &&
                (_configuration.DiscountPerc > 0 && _configuration.DiscountPerc <= 100) &&
                _configuration.QtyX > 1 &&
                _configuration.Items.Count > 1;
        }
    }
}

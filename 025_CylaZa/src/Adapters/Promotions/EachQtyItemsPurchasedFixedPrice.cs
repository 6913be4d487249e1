using System;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace CylaZa.Adapters.Promotions
{
    /// <summary>
    /// Preço Fixo Por cada X artigos comprados Preço igual a N
    /// </summary>
    [Promotion((int) ECodPromotion.EachQtyItemsPurchasedFixedPrice,
        "[ Por cada numero de artigos comprados ] Preço fixo: compra cada Xº,Yº ou Zº produto por N€")]
    public class EachQtyItemsPurchasedFixedPrice : IPromotionPort
    {
        private readonly PromotionConfig _configuration;
        private readonly Transaction _transaction;

        public EachQtyItemsPurchasedFixedPrice(Transaction transaction, PromotionConfig config)
        {
            _transaction = transaction;
            _configuration = config;
        }

        private void ApplyPromotion(System.Collections.Generic.List<TransactionItem> filterList,
            double discountItemsCount, ref bool changed)
        {
            // The count is turned into the number of units that may take the fixed price: 7 units
            // with QtyX 3 allow 2.
            if (discountItemsCount < _configuration.QtyX) return;

            // Para no calculo final não sobrar.
            discountItemsCount = Math.Truncate(discountItemsCount / _configuration.QtyX);
            double aplicCount = 0;
            double countQtyRestant = 0;

            foreach (var item in filterList)
            {
                if (discountItemsCount == aplicCount) break;

                // Lines whose unit value is already below ValueX are not repriced, but their units
                // still add to the carried count, just as lines that complete no group do.
                if (countQtyRestant + item.Qty < _configuration.QtyX || item.Value / item.Qty < _configuration.ValueX)
                {
                    countQtyRestant += item.Qty;
                    continue;
                }
                
                // One unit is repriced per completed group, never more than the line holds. Trace
                // with QtyX 2, ValueX 1, carry 1 and a line of 3 units worth 9: min(3, 4/2) = 2
                // units, ptAplic = 9 - (3*1 + 1*2) = 4, new Value 5, carry 4 % 2 = 0.
                var aplic = Math.Min(item.Qty, Math.Truncate((countQtyRestant + item.Qty) / _configuration.QtyX));
                var ptAplic = item.Value - (item.Value / item.Qty * (item.Qty - aplic) + _configuration.ValueX * aplic);
                countQtyRestant = (countQtyRestant + item.Qty) % _configuration.QtyX;

                var newItem = item.Clone();
                newItem.Value -= Math.Round(ptAplic, 2);
                newItem.Value = Math.Round(newItem.Value, 2);
                // With tax included the gross Price becomes the new unit value (5/3 = 1.67 above);
                // otherwise PriceNet does. Discount is not increased by this promotion.
                newItem.Price = _configuration.TaxIncluded ? Math.Round(newItem.Value / item.Qty, 2) : newItem.Price;
                newItem.PriceNet = _configuration.TaxIncluded ? newItem.PriceNet : Math.Round(newItem.Value / item.Qty, 2);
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
            // ValueX must be positive, and QtyX above 1 keeps the divisions by QtyX away from
            // zero.
            return _configuration.Code == (int) ECodPromotion.EachQtyItemsPurchasedFixedPrice
                   && _configuration.ValueX > 0
                   && _configuration.QtyX > 1
                   && _configuration.Items.Count > 0;
        }
    }
}

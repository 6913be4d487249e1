/*
 * Makes one unit of the most expensive selected item free once the selected items together reach
 * QtyX units.
 */
using System.Linq;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions
{
    /// <summary>
    /// Desconto 100% do mais caro, sobre a compra (Não paga o mais caro)
    /// </summary>
    [Promotion((int) ECodPromotion.MoreExpensiveOnPurchase, "[ Simples ] O mais caro, sobre a compra (Não paga o mais caro)")]
    public class MoreExpensiveOnPurchase : IPromotionPort
    {
        private readonly PromotionConfig _configuration;
        private readonly Transaction _transaction;

        public MoreExpensiveOnPurchase(Transaction transaction, PromotionConfig config)
        {
            _transaction = transaction;
            _configuration = config;
        }

        public Transaction Calculate(out bool changed)
        {
            changed = false;

            // Both the sort order and the price used for the discount follow the transaction's
            // TaxIncluded, not the promotion's.
            var list = _transaction.GetItemsFilterByItemsAndProgressive(_configuration).SortByPriceDesc(_transaction.TaxIncluded);
            if (list.SumTotalQty() < _configuration.QtyX) return _transaction;

            var maxValueItem = list.First();
            changed = true;

            // The top line is changed in place. A single-unit line loses its whole Value to
            // Discount. A line of several units loses one unit's Price or PriceNet, so 3 units
            // worth 30 at price 10 drop to 20.
            if (maxValueItem.Qty == 1)
            {
                maxValueItem.Discount += maxValueItem.Value;
                maxValueItem.Value = 0;

                return _transaction;
            }

            maxValueItem.Discount += _transaction.TaxIncluded ? maxValueItem.Price : maxValueItem.PriceNet;
            maxValueItem.Value -= _transaction.TaxIncluded ? maxValueItem.Price : maxValueItem.PriceNet;

            return _transaction;
        }

        public bool CanCalculate()
        {
            // Requires more than one configured item and QtyX above 1.
            return _configuration.Code == (int)ECodPromotion.MoreExpensiveOnPurchase
                   && _configuration.Items.Count > 1
                   && _configuration.QtyX > 1;
        }
    }
}

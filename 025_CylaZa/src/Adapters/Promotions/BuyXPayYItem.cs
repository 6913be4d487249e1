/*
 * Makes some units of each qualifying product free for every full block of QtyX units bought. The
 * filtered lines are grouped per product with summed quantity, and each group gets its count of
 * free units. The product's lines are then walked in order, zeroing whole lines while the free
 * units cover them and partly discounting the first larger line. Each changed line is replaced in
 * Items by a clone.
 */
using System;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions
{
    [Promotion(4,"[ Simples ] Compra X paga Y do mesmo produto ")]
    public class BuyXPayYItem : IPromotionPort
    {
        private readonly Transaction _transaction = null!;
        private readonly PromotionConfig _configuration = null!;

        public BuyXPayYItem(Transaction transaction, PromotionConfig config) { _transaction = transaction; _configuration = config; }

        public Transaction Calculate(out bool changed)
        {
            changed = false;

            // Simples: Quando o cliente compra em uma mesma facutra os itens que estão na lista                      

            var itemsGrouped = _transaction.GetGroupingListFilterItemsFamiliesAndProgressive(_configuration);

            foreach (var item in itemsGrouped)
            {
                // Vai calcular quantos itens poderá ter desconto de acordo com a compra

                double qtyFree = Math.Truncate(item.Qty / _configuration.QtyX) * (_configuration.QtyX - _configuration.QtyY);

                // Sem desconto cai fora
                if (qtyFree == 0) continue;

                foreach (var itemcs in _transaction.GetItemsByIdAndProgressive(item.Code, _configuration.Progressive))
                {
                    TransactionItem _nItem = itemcs.Clone();

                    // A line that fits within the remaining free units is zeroed entirely, and its
                    // quantity is taken off qtyFree.
                    if (itemcs.Qty <= qtyFree)
                    {
                        _nItem.Discount += _nItem.Value;
                        _nItem.Value = 0;
                        _nItem.AlreadyCalc = true;
                        changed = true;

                        // Cai no balanceamento do desconto
                        _transaction.Items[_transaction.Items.IndexOf(itemcs)] = _nItem;

                        qtyFree -= itemcs.Qty;
                        continue;
                    }

                    if (qtyFree == 0) break;

                    // Discount is set to the unit value times the free units left, and qtyFree is
                    // then cleared so later lines stay unchanged; a line with zero value is
                    // skipped and leaves qtyFree for the next line.
                    if (_nItem.Value > 0)
                    {
                        _nItem.Discount = (_nItem.Value / itemcs.Qty) * qtyFree;
                        _nItem.Value -= _nItem.Discount;
                        _nItem.AlreadyCalc = true;
                        changed = true;

                        // Cai no balanceamento do desconto
                        _transaction.Items[_transaction.Items.IndexOf(itemcs)] = _nItem;
                        qtyFree = 0;
                    }
                }//fim do for

            }//fim do for

            return _transaction;
        }


        /// <summary>
        /// Requires code 4, QtyX greater than QtyY, a positive QtyY and at least one configured
        /// item.
        /// </summary>
        public bool CanCalculate()
        {
            return _configuration.Code == 4 &&
                _configuration.QtyX > _configuration.QtyY &&
                (_configuration.QtyY > 0) &&
                _configuration.Items.Count > 0;
        }
    }
}

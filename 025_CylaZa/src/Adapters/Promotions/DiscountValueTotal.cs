/*
 * Takes a fixed amount off the sale once its total value reaches ValueX. The amount is either
 * added to the transaction's GlobalDiscount or spread over every line in proportion to that line's
 * value. When spread, each changed line is replaced in Items by a clone.
 */
using System;
using System.Collections.Generic;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions
{
    [Promotion(3, "[ Simples ] Valor fixo de desconto para toda a venda (A partir de X€ em compras)")]
    public class DiscountValueTotal : IPromotionPort
    {
        private readonly Transaction _transaction = null!;
        private readonly PromotionConfig _configuration = null!;

        public DiscountValueTotal(Transaction transaction, PromotionConfig config) { _transaction = transaction; _configuration = config; }

        public Transaction Calculate(out bool changed)
        {
            changed = false;
            // Simples: Sobre o total


            double total = _transaction.Items.SumTotalValue();
            if (total < _configuration.ValueX) return _transaction;

            //O caso Aplica desconto sobre o total
            if (_configuration.UseGlobalDiscount)
            {
                _transaction.GlobalDiscount += _configuration.DiscountValue;
                changed = true;
                return _transaction;
            }


            //O caso de não usar o desconto global vai abater do valor item a item o desconto proporcional
            double PercDiscount = 100 * _configuration.DiscountValue / total;

            // Iterating a copy lets the loop assign into _transaction.Items without changing the
            // list being enumerated; positions in the copy match those in Items.
            List<TransactionItem> itens = new();      // Itens a Serem pagos pelo cliente
            itens.AddRange(_transaction.Items.ToArray());

            foreach (TransactionItem x in itens)
            {
                var _nItem = x.Clone();

                // The amount became a percentage of the total, so each line bears its share: a
                // total of 200 and DiscountValue 20 give 10%, so a line worth 50 loses 5.
                double discount = _nItem.Value * PercDiscount / 100;

                _nItem.Discount += discount;
                _nItem.Value -= discount;
                _nItem.AlreadyCalc = true;
                changed = true;

                // Cai no balanceamento do desconto
                _transaction.Items[itens.IndexOf(x)] = _nItem;
            }

            return _transaction;
        }


        /// <summary>
        /// ValueX above DiscountValue keeps the spread percentage under 100, since the total is at
        /// least ValueX.
        /// </summary>
        public bool CanCalculate()
        {
            return _configuration.Code == 3 &&
                 _configuration.ValueX > 0 &&
                 _configuration.DiscountValue > 0 && _configuration.ValueX  > _configuration.DiscountValue;
        }

    }
}

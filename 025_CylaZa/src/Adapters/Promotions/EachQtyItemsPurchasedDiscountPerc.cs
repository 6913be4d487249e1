/*
 * Gives a percentage discount on one unit per completed block of QtyX units among the qualifying
 * items or families. Calculate filters the transaction's lines, then runs ApplyPromotion once over
 * the whole filtered list. When GroupByProduct is set, it runs ApplyPromotion once per product
 * over that product's lines instead. ApplyPromotion walks the lines in the given order, counting
 * units. It discounts each line on which a block completes and replaces that line in Items with a
 * clone.
 */
using System;
using System.Collections.Generic;
using Bravanor.Promotions.Adapters;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions
{
    [Promotion(11, "[ Por cada numero de artigos comprados ] % de desconto: na compra do Xº,Yº ou Zº produto obtenha N% desconto")]
    public class EachQtyItemsPurchasedDiscountPerc : IPromotionPort
    {
        private readonly Transaction _transaction = null!;
        private readonly PromotionConfig _configuration = null!;

        public EachQtyItemsPurchasedDiscountPerc(Transaction transaction, PromotionConfig config) { _transaction = transaction; _configuration = config; }


        private void ApplyPromotion(List<TransactionItem> filterList, ref bool changed)
        {
            double qty = filterList.SumTotalQty();

            if (qty < _configuration.QtyX)
            {
                Logger.Instance.Log(11, $"Qtd ({qty}) não atingiu a qtd ({_configuration.QtyX}) da promoção.");
                return;
            }

            // From here qty holds the number of complete blocks, which caps how many units get
            // discounted.
            qty = Math.Truncate(qty / _configuration.QtyX);
            double qtyApplyDiscount = 0;
            double qtyAcc = 0;

            foreach (var item in filterList)
            {

                // Stops once every complete block has been discounted.
                if (qty == qtyApplyDiscount) return;

                //Compra X Leve Y com ou sem agrupamento então é por item
                if ((qtyAcc + item.Qty) < _configuration.QtyX)
                {
                    // A line that does not finish a block only adds to the running count.
                    qtyAcc += item.Qty;
                    continue;
                }

                //Aplicando Desconto
                double discount = item.Value / item.Qty / 100 * _configuration.DiscountPerc;
                // One line can finish several blocks. With QtyX 3 and DiscountPerc 50, take a line
                // of 2 units, then a line of 5 units worth 50. The first line adds 2 to qtyAcc.
                // The second gives 50 / 5 / 100 * 50 = 5 per unit, Truncate(7 / 3) = 2 blocks and
                // a discount of 10. qtyAcc then becomes 7 % 3 = 1, which is carried forward.
                double qtyApply = Math.Truncate((qtyAcc + item.Qty) / _configuration.QtyX);

                //atualizo a quantidade ja promocionada                
                qtyAcc = ((qtyAcc + item.Qty) % _configuration.QtyX);
                var _nItem = item.Clone();

                // Discount gets the amount rounded to two decimals, while Value takes the
                // unrounded amount and is rounded afterwards.
                _nItem.Discount += Math.Round((discount * qtyApply), 2);
                Logger.Instance.Log(11, $"Item {item.Code}. Desconto de {Math.Round((discount * qtyApply), 2)}");
                _nItem.Value -= (discount * qtyApply);
                _nItem.Value = Math.Round(_nItem.Value, 2);
                _nItem.AlreadyCalc = true;
                changed = true;

                _transaction.Items[_transaction.Items.IndexOf(item)] = _nItem;
                qtyApplyDiscount += qtyApply;

            }// fim do for externo

        }

        public Transaction Calculate(out bool changed)
        {

            changed = false;

            // Simples: Por cada (10) numero de artigos comprados => % de desconto: na compra do Xº artigo obtenha N% desconto.
            List<TransactionItem> workFilterList = _transaction.GetItemsFilterByItemsFamiliesAndProgressive(_configuration);
            Logger.Instance.Log(11, $"{workFilterList.Count} de {_transaction.Items.Count} estão em promoção.");

            //Verifica se estou agrupando por produto nao faz aplicação de calculo
            if (!_configuration.GroupByProduct)
            {

                //Aplica promocao por item
                Logger.Instance.Log(11, "Iniciando cálculo s/ agrupamento por produto.");
                ApplyPromotion(workFilterList, ref changed);
                return _transaction;
            } // fim do if sem agrupamento

            Logger.Instance.Log(11, "Iniciando cálculo c/ agrupamento por produto.");
            // Grouping yields one entry per item code. Each product's lines are then fetched again
            // from the transaction under the Progressive setting, and each call starts a fresh
            // count, so blocks never span products.
            var workGroupingList = workFilterList.GroupByItemidAndSumQty();

            //Aplica promocao por agrupamento de produto
            foreach (var itemgroup in workGroupingList)
            {
                ApplyPromotion(_transaction.GetItemsByIdAndProgressive(itemgroup.Code, _configuration.Progressive), ref changed);
            }
            return _transaction;
        }


        /// <summary>
        /// Requires code 11, a percentage in (0, 100], QtyX above 1 and at least one configured
        /// item.
        /// </summary>
        public bool CanCalculate()
        {
            return _configuration.Code == 11 &&
              (_configuration.DiscountPerc > 0 && _configuration.DiscountPerc <= 100) &&
                _configuration.QtyX > 1 &&
              _configuration.Items.Count > 0;
        }
    }
}

using System;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions
{
    /// <summary>
    /// Takes DiscountValue off each unit of every matching item.
    /// </summary>
    [Promotion(2,"[ Simples ] Valor fixo de desconto no item")]
    public class DiscountValueItem : IPromotionPort
    {
        private readonly Transaction _transaction = null!;
        private readonly PromotionConfig _configuration = null!;

        public DiscountValueItem(Transaction transaction, PromotionConfig config) { _transaction = transaction; _configuration = config; }

        public Transaction Calculate(out bool changed)
        {
            changed = false;

            // SIMPLES : sobre o item, um valor, controle no preco nao no produto. so muda a platica de caixa            
            var filterList = _transaction.GetItemsFilterByItemsAndProgressive(_configuration);

            foreach (var item in filterList)
            {
                // Scaled by quantity and capped at the line value: 3 units at 5 off on a value of
                // 12 gives 12, not 15.
                double discount = _configuration.DiscountValue * item.Qty;

                // se do desconto maior que o valor item faz com o valor do item
                if (discount > item.Value) discount = item.Value;
                
                var _nItem = item.Clone();

                _nItem.Discount += discount;
                _nItem.Value -= discount;
                _nItem.AlreadyCalc = true;
                changed = true;

                // Cai no balanceamento do desconto
                _transaction.Items[_transaction.Items.IndexOf(item)] = _nItem;
                
            }

            return _transaction;
        }


        /// <summary>
        /// Needs a positive DiscountValue and at least one configured item.
        /// </summary>
        public bool CanCalculate()
        {
            return _configuration.Code == 2 &&
                _configuration.Items.Count > 0 &&
                _configuration.DiscountValue > 0;
        }

    }
}

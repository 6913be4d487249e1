using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions
{
    /// <summary>
    /// Takes DiscountPerc off the full value of every matching item, changing the items in place.
    /// </summary>
    [Promotion(1, "[ Simples ] Percentual de desconto no produto")]
    public class DiscountPercentageItem : IPromotionPort
    {
        private readonly Transaction _transaction = null!;
        private readonly PromotionConfig _configuration = null!;

        public DiscountPercentageItem(Transaction transaction, PromotionConfig config) { _transaction = transaction;
            _configuration = config; }

        public Transaction Calculate(out bool changed)
        {
            changed = false;
            // Simples: Sobre o item; Temos percentual de desconto, se lista vaizia o desconto é para todos. 

            //Vou obter os itens selecionados
            var filterList = _transaction.GetFilterAll(_configuration);

            foreach (var item in filterList)
            {
                // Example: Value 50 at 20% gives 10 off, leaving 40.
                double discount = item.Value * _configuration.DiscountPerc / 100;
                item.Discount += discount;
                item.Value -= discount;
                item.AlreadyCalc = true;
                changed = true;
            }

            return _transaction;
        }
        

        /// <summary>
        /// Needs a percentage in (0, 100]; with no configured item it applies to every item.
        /// </summary>
        public bool CanCalculate()
        {
            return _configuration.Code == 1 
                && _configuration.DiscountPerc >0 && _configuration.DiscountPerc <= 100;
        }

    }
}

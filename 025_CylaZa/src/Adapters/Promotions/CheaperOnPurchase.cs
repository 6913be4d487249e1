using System.Linq;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions
{
    /// <summary>
    /// Once the filtered quantity reaches QtyX, one unit of the cheapest item is made free.
    /// </summary>
    [Promotion(5, "[ Simples ] Não paga o item mais barato da compra")]
    public class CheaperOnPurchase : IPromotionPort
    {
        private readonly Transaction _transaction = null!;
        private readonly PromotionConfig _configuration = null!;

        public CheaperOnPurchase(Transaction transaction, PromotionConfig config) { _transaction = transaction; _configuration = config; }

        public Transaction Calculate(out bool changed)
        {

            changed = false;

            // Só vai funcionar se as listas de itens não for informada ou o item faça parte
            // e se o progressivo no caso falso pegue todos os items e True apenas os items em falta pelas outra promotions executadas
            var filterList = _transaction
                .GetItemsFilterByItemsAndProgressive(_configuration)
                .SortByPriceAsc(_transaction.TaxIncluded);

            //Verifica quantidade do item para promocao
            if (filterList.SumTotalQty() < _configuration.QtyX) return _transaction;

            // Sorted by ascending price, so the first element is the cheapest.
            TransactionItem item = filterList!.First();

            // Set before the branches because both of them change the item.
            changed = true;

            //Se a quantidade for 1 nao faz calculo e zera o item
            if (item.Qty == 1)
            {
                item.Discount += item.Value;
                item.Value = 0;
                item.AlreadyCalc = true;

                return _transaction;
            }

            //Se maior converte+calcula o valor unitario             
            item.Discount += (item.Value / item.Qty);
            item.Value -= (item.Value / item.Qty);
            item.AlreadyCalc = true;

            return _transaction;
        }


        /// <summary>
        /// Requires more than one configured item and QtyX of at least 2.
        /// </summary>
        public bool CanCalculate()
        {
            return _configuration.Code == 5 &&
              _configuration.Items.Count > 1 &&
              _configuration.QtyX > 1;
        }

    }
}

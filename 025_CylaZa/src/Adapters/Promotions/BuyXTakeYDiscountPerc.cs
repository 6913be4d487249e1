using System;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions
{
    /// <summary>
    /// The quantity bought of ItemId caps how many units of OfferItemId get DiscountPerc.
    /// </summary>
    [Promotion(8, "[ Compre X Leve Y ] Percentagem de desconto: Compre X leve Y com Z% desconto")]
    public class BuyXTakeYDiscountPerc : IPromotionPort
    {
        private readonly Transaction _transaction = null!;
        private readonly PromotionConfig _configuration = null!;

        public BuyXTakeYDiscountPerc(Transaction transaction, PromotionConfig config) { _transaction = transaction; _configuration = config; }

        public Transaction Calculate(out bool changed)
        {

            changed = false;

            // Compre X (ItemId) leve Y (OfferItemId) desconto de Z (DiscountPerc)
            Transaction t = _transaction;

            foreach (var x in _configuration.Items)
            {
                double qty = _transaction.GetItemsById(x.ItemId).SumTotalQty();
                // Entries with nothing bought or no offer item are skipped.
                if (qty == 0 ||
                    string.IsNullOrEmpty(x.OfferItemId)) continue;


                var offer = _transaction.GetItemsByIdAndProgressive(x.OfferItemId, _configuration.Progressive);
                if (offer.SumTotalQty() == 0) continue;

                //Verifica se pode aplicar desconto no mesmo item
                //Compre X Leve Y no mesmo produto => Ex: Compre 1 leve 2, Compre 2 leve 4.Quando é no mesmo item divide  por 2
                if (x.ItemId == x.OfferItemId)
                {
                    qty = Math.Floor(qty / 2);
                }

                // aqui tem que fazer um for e calcular item por item
                foreach (var item in offer)
                {
                    //zera desconto
                    double discount = 0;
                    TransactionItem? _nItem = item.Clone();


                    // Lines fully covered take the percentage on their whole value and reduce the
                    // remaining quantity.
                    if (item.Qty <= qty)
                    {
                       discount = _nItem.Value / 100 * _configuration.DiscountPerc;

                        // Atualizo os dados do item
                        _nItem.Discount += discount;
                        _nItem.Value -= discount;
                        _nItem.AlreadyCalc = true;
                        changed = true;

                        // Atualizo o item na lista de items
                        t.Items[t.Items.IndexOf(item)] = _nItem;

                        qty -= item.Qty;

                        continue;
                    }

                    if (qty == 0)
                        break;

                    // The last partially covered line is discounted only on the remaining units:
                    // Value 30, Qty 3, 2 left, 10% gives 20 / 100 * 10 = 2.
                    discount = ((_nItem.Value / item.Qty) * qty) / 100 * _configuration.DiscountPerc;

                    _nItem.Discount += discount;
                    _nItem.Value -= discount;
                    _nItem.AlreadyCalc = true;
                    changed = true;

                    t.Items[t.Items.IndexOf(item)] = _nItem;

                    qty = 0;

                    break;

                }  //fim interno
            } //fim externo

            return t;
        }


        /// <summary>
        /// DiscountPerc is only checked to be positive here, with no upper bound of 100.
        /// </summary>
        public bool CanCalculate()
        {
            return _configuration.Code == 8 &&            
              _configuration.DiscountPerc > 0 &&
              _configuration.Items.Count > 0;
        }

    }
}

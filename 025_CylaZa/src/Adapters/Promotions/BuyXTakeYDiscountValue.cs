using System;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions
{
    /// <summary>
    /// Same allocation as the percentage variant, but each discounted unit loses DiscountValue.
    /// </summary>
    [Promotion(9, "[ Compre X Leve Y ] Valor fixo de desconto: Compre X leve Y com Z€ de desconto")]
    public class BuyXTakeYDiscountValue : IPromotionPort
    {
        private readonly Transaction _transaction = null!;
        private readonly PromotionConfig _configuration = null!;

        public BuyXTakeYDiscountValue(Transaction transaction, PromotionConfig config) { _transaction = transaction; _configuration = config; }

        public Transaction Calculate(out bool changed)
        {

            changed = false;

            // Compre X (ItemId) leve Y (OfferItemId) desconto de Z (ValueX)
            Transaction t = _transaction;

            foreach (var x in _configuration.Items)
            {
                double qty = _transaction.GetItemsById(x.ItemId).SumTotalQty();
                if (qty == 0 ||
                    string.IsNullOrEmpty(x.OfferItemId)) continue;


                var offer = _transaction.GetItemsByIdAndProgressive(x.OfferItemId, _configuration.Progressive);
                if (offer.SumTotalQty() == 0) continue;

                //Verifica se pode aplicar desconto no mesmo item
                //Compre X Leve Y no mesmo produto => Ex: Compre 1 leve 2, Compre 2 leve 4.Quando é no mesmo item divide  por 2
                if (x.ItemId == x.OfferItemId)
                {
                    // Same product on both sides: one unit in each whole pair bought is discounted.
                    qty = Math.Floor(qty / 2);
                }

                // aqui tem que fazer um for e calcular item por item
                foreach (var item in offer)
                {
                    //zera desconto
                    double discount = 0;
                    TransactionItem? _nItem = item.Clone();


                    if (item.Qty <= qty)
                    {
                        // Fixed value per unit, capped at the line value so Value never goes
                        // negative: 3 units at 2 off is 6.
                        discount = _configuration.DiscountValue * item.Qty;

                        if (discount > _nItem.Value) discount = _nItem.Value;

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

                    // Partial line: only the remaining units are discounted, with the same cap at
                    // the line value.
                    discount = _configuration.DiscountValue * qty;

                    if (discount > _nItem.Value) discount = _nItem.Value;

                    _nItem.Discount += discount;
                    _nItem.Value -= discount;
                    _nItem.AlreadyCalc = true;
                    changed = true;

                    t.Items[t.Items.IndexOf(item)] = _nItem;

                    qty =0;

                    break;

                }  //fim interno
            } //fim externo

            return t;
        }


        public bool CanCalculate()
        {
            return _configuration.Code == 9 &&              
              _configuration.DiscountValue > 0 &&
              _configuration.Items.Count > 0;
        }

    }
}

using System;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions
{
    /// <summary>
    /// Offered units are resold at the fixed unit price ValueX, limited by the quantity bought.
    /// </summary>
    [Promotion(10, "[ Compre X Leve Y ] Preço fixo: Compre X leve Y por Z€")]
    public class BuyXTakeYFixedPrice : IPromotionPort
    {
        private readonly Transaction _transaction = null!;
        private readonly PromotionConfig _configuration = null!;

        public BuyXTakeYFixedPrice(Transaction transaction, PromotionConfig config) { _transaction = transaction; _configuration = config; }

        public Transaction Calculate(out bool changed)
        {

            changed = false;

            // Compre X (ItemId) leve Y (OfferItemId) por Z
            Transaction t = _transaction;

            foreach (var x in _configuration.Items)
            {
                double qty = _transaction.GetItemsById(x.ItemId).SumTotalQty();
                if (qty == 0 ||
                    string.IsNullOrEmpty(x.OfferItemId)) continue;


                var offer = _transaction.GetItemsByIdAndProgressive(x.OfferItemId, _configuration.Progressive);
                double offerQty = offer.SumTotalQty();
                if (offerQty == 0) continue;

                //Verifica se tem item suficiente para pegar o desconto
                offerQty = offerQty > qty ? qty : offerQty;

                //Verifica se pode aplicar desconto no mesmo item
                //Compre X Leve Y no mesmo produto => Ex: Compre 1 leve 2, Compre 2 leve 4.Quando é no mesmo item divide  por 2
                if (x.ItemId == x.OfferItemId)
                {
                    // For the same product this overrides the cap above with half the bought
                    // quantity.
                    offerQty = Math.Floor(qty / 2);
                }

                // aqui tem que fazer um for e calcular item por item
                foreach (var item in offer)
                {
                    //Verifica se o valor comprado ja é menor que o desconto nao aplica a promocao
                    double valueItem = _configuration.ValueX;
                    // Lines whose unit price is already at or below ValueX are skipped and do not
                    // use up offer quantity.
                    if ((item.Value / item.Qty) <= valueItem) continue; 


                    var _nItem = item.Clone();

                    if (item.Qty <= offerQty)
                    {
                        // Atualizando  o item
                        
                        _nItem.Value = valueItem * _nItem.Qty;
                        // Only the price matching the configured tax mode is replaced; the other
                        // keeps its value.
                        _nItem.Price = _configuration.TaxIncluded ? valueItem : _nItem.Price;
                        _nItem.PriceNet = _configuration.TaxIncluded ? _nItem.PriceNet : valueItem;
                        _nItem.AlreadyCalc = true;
                        changed = true;

                        // Atualizo o item na lista de items
                        t.Items[t.Items.IndexOf(item)] = _nItem;

                        offerQty -= item.Qty;

                        continue;
                    }

                    if (offerQty == 0)
                        break;

                    // Atualizando parte do item, divisão para colocar o preco do item +caro perdido e multiplicação do preco
                    double parte1 = item.Value / item.Qty * (item.Qty - offerQty);
                    double parte2 = valueItem * offerQty;                    

                    _nItem.Value = parte1 + parte2;
                    _nItem.Price = _configuration.TaxIncluded ? Math.Round(_nItem.Value / _nItem.Qty,2) : _nItem.Price;
                    _nItem.PriceNet = _configuration.TaxIncluded ? _nItem.PriceNet : Math.Round(_nItem.Value/_nItem.Qty,2); 
                    _nItem.AlreadyCalc = true;
                    changed = true;


                    // Atualizo o item na lista de items
                    t.Items[t.Items.IndexOf(item)] = _nItem;

                    offerQty = 0;

                    break;

                }  //fim interno
            } //fim externo

            return t;
        }


        /// <summary>
        /// Only ValueX above zero and at least one configured item are required.
        /// </summary>
        public bool CanCalculate()
        {
            return _configuration.Code == 10 &&              
              _configuration.ValueX > 0 &&
              _configuration.Items.Count > 0;
        }

    }
}

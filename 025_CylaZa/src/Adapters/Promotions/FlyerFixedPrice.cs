/*
 * Sets a flyer price, with no quantity condition, on each item in the given progressive whose code
 * has an entry in the configured Items.
 */
using System.Linq;
using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions;

/// <summary>
/// Novo preço sem pré-requisitos
/// </summary>
[Promotion((int)ECodPromotion.FlyerFixedPrice, "[ Folheto ] Novo preço por produto")]
public class FlyerFixedPrice : IPromotionPort
{
    private readonly Transaction _transaction;
    private readonly PromotionConfig _configuration;

    public FlyerFixedPrice(Transaction transaction, PromotionConfig config)
    {
        _transaction = transaction;
        _configuration = config;
    }

    public Transaction Calculate(out bool changed)
    {
        changed = false;

        foreach (var item in _transaction.GetItemsFilterByProgressive(_configuration.Progressive))
        {
            // If several entries share a code, only the first is used.
            var matchingConfig = _configuration.Items.Where(i => i.ItemId == item.Code);

            if (matchingConfig.Any())
            {
                var prc = matchingConfig.First();
                // Value becomes ValueX times quantity, unrounded, even when that is above the old
                // value: ValueX 1.99 over 3 units gives 5.97. The item is changed in place rather
                // than cloned, and Discount is untouched. ValueX becomes Price when tax is
                // included, otherwise PriceNet.
                var valueAplic = prc.ValueX * item.Qty;
                var vlQty = valueAplic;
                item.Value = vlQty;
                item.Price = _configuration.TaxIncluded ? prc.ValueX : item.Price;
                item.PriceNet = _configuration.TaxIncluded ? item.PriceNet : prc.ValueX;
                item.AlreadyCalc = true;
                
                changed = true;
            }
        }

        return _transaction;
    }

    public bool CanCalculate()
    {
        return _configuration.Code == (int)ECodPromotion.FlyerFixedPrice && _configuration.Items.Count > 0;
    }
}

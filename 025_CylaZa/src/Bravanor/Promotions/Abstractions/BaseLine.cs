/*
 * Splits a quantity into tier lines from the configured Baselines for promotion classes derived
 * from BaseLineAbstract, which also holds the shared transaction and configuration.
 */
using System.Collections.Generic;
using System.Linq;

using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;

namespace Bravanor.Promotions.Abstractions;

/// <summary>
/// One tier share: a quantity and the ValueX of the baseline that priced it.
/// </summary>
public class BaseLine
{
    public double Qty { get; set; }
    public double Value { get; set; }
}

public class BaseLineAbstract
{
    protected readonly PromotionConfig _configuration;
    protected readonly Transaction _transaction;

    public BaseLineAbstract(Transaction transaction, PromotionConfig config)
    {
        _transaction = transaction;
        _configuration = config;
    }

    protected List<TransactionItem> GetGroupingList()
    {
        return _transaction.GetGroupingListFilterItemsAndProgressive(_configuration);
    }

    /// <summary>
    /// Fills full slices of the tier with the largest QtyY while the quantity reaches its QtyX. Any
    /// rest goes into the first tier whose QtyX..QtyY range holds it, or is dropped if none does.
    /// With tiers 1-2 at 5 and 3-6 at 12, qty 14 gives 6 and 6 at 12, then 2 at 5. The outer loop
    /// runs at most once, and Baselines must not be empty for a positive qty, since First() throws.
    /// </summary>
    protected List<BaseLine> GetBaseLines(double qty)
    {
        var result = new List<BaseLine>();

        while (qty > 0)
        {
            var maxItem = _configuration.Baselines.OrderByDescending(item => item.QtyY).First();
            while (qty >= maxItem.QtyX)
            {
                result.Add(new BaseLine
                {
                    Qty = qty > maxItem.QtyY ? maxItem.QtyY : qty,
                    Value = maxItem.ValueX
                });
                qty -= qty > maxItem.QtyY ? maxItem.QtyY : qty;
            }

            if (qty == 0) break;

            maxItem = _configuration.Baselines.FirstOrDefault(item => item.QtyX <= qty && item.QtyY >= qty);
            if (maxItem == null) break;

            result.Add(new BaseLine
            {
                Qty = qty,
                Value = maxItem.ValueX
            });
            qty = 0;
            
            break;
        }

        return result;
    }
}

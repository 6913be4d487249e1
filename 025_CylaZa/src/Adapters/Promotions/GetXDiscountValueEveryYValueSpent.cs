/*
 * Turns each complete ValueY spent across the selected items into ValueX of discount. The discount
 * is booked either as a transaction-wide GlobalDiscount or spread over the items in proportion to
 * their values.
 */
using System;
using System.Linq;

using CylaZa.Domain.Core;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using CylaZa.Ports;

namespace CylaZa.Adapters.Promotions;

/// <summary>
/// Desconto variável simples
/// </summary>
[Promotion((int)ECodPromotion.GetXDiscountValueEveryYValueSpent, "[ Simples ] Obtenha valor X de desconto para cada valor Y gasto")]
public class GetXDiscountValueEveryYValueSpent : IPromotionPort
{
    private readonly PromotionConfig _configuration;
    private readonly Transaction _transaction;

    public GetXDiscountValueEveryYValueSpent(Transaction transaction, PromotionConfig config)
    {
        _transaction = transaction;
        _configuration = config;
    }

    private Transaction ApplyCalcToList(System.Collections.Generic.List<TransactionItem> list, double discount, ref bool changed)
    {
        // With UseGlobalDiscount the items are left alone and the whole amount goes to the
        // transaction.
        if (_configuration.UseGlobalDiscount)
        {
            _transaction.GlobalDiscount += discount;
            changed = true;
            return _transaction;
        }

        double listValue = list.SumTotalValue();
        
        // Every item gets the same share of its own Value; a discount of 1 over three items worth
        // 1 each is 33.33% apiece.
        double perc = 100 * discount / listValue;

        double erro = 0;
        foreach (TransactionItem item in list)
        {
            TransactionItem newItem = item.Clone();
            // Each share is rounded to cents and the rounding remainder is summed. The last item
            // takes its rounded share plus the whole remainder, so the three items above get 0.33,
            // 0.33 and 0.34 and the total stays at 1.
            erro += newItem.Value * perc / 100 - Math.Round(newItem.Value * perc / 100, 2);
            double val = list.Last() == item ? Math.Round(newItem.Value * perc / 100, 2)+erro : Math.Round(newItem.Value * perc / 100, 2);
            newItem.Discount += val;
            newItem.Value -= val;
            newItem.AlreadyCalc = true;

            changed = true;

            _transaction.Items[_transaction.Items.IndexOf(item)] = newItem;
        }

        return _transaction;
    }

    public Transaction Calculate(out bool changed)
    {
        changed = false;
        var filterList = _transaction.GetFilterAll(_configuration);
        // Spending 47 with ValueY 10 and ValueX 2 gives floor(4.7) * 2 = 8. Spending below ValueY
        // gives 0, and the transaction is returned unchanged.
        double totalDiscount = Math.Truncate(filterList.SumTotalValue() / _configuration.ValueY) * _configuration.ValueX;

        if (totalDiscount == 0) return _transaction;
        return ApplyCalcToList(filterList, totalDiscount, ref changed);
    }

    public bool CanCalculate()
    {
        // Requiring ValueX above zero and below ValueY also keeps ValueY positive for the division
        // in Calculate.
        if (_configuration.IgnoreList && _configuration.Items.Count == 0) return false;

        return _configuration.Code == (int)ECodPromotion.GetXDiscountValueEveryYValueSpent
               && _configuration.ValueX < _configuration.ValueY
               && _configuration.ValueX > 0;
    }
}

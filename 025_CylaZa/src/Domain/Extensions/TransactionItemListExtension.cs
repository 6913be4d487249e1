/*
 * Helpers over a list of sale lines: grouping by code, ordering by price and computing totals.
 * Each returns a new list or a number and leaves the input list unchanged. The grouped lines are
 * new objects that hold only Code and Qty.
 */
using System.Collections.Generic;
using System.Linq;
using CylaZa.Domain.Entities;

namespace CylaZa.Domain.Extensions;

public static class TransactionItemListExtension
{
    public static List<TransactionItem> GroupByItemidAndSumQty(this List<TransactionItem> list)
    {
        return list.GroupBy(item => item.Code)
            .Select(group => new TransactionItem { Code = group.Key, Qty = group.Sum(item => item.Qty) }).ToList();
    }

    /// <summary>
    /// Orders by Price when tax is included and by PriceNet otherwise; OrderBy is stable, so equal
    /// prices keep their input order.
    /// </summary>
    public static List<TransactionItem> SortByPriceAsc(this List<TransactionItem> list, bool TaxIncluded)
    {
        return list.OrderBy(item => TaxIncluded ? item.Price : item.PriceNet).ToList();
    }

    public static List<TransactionItem> SortByPriceDesc(this List<TransactionItem> list, bool TaxIncluded)
    {
        return list.OrderByDescending(item => TaxIncluded ? item.Price : item.PriceNet).ToList();
    }

    /// <summary>
    /// Only the value total is rounded, to 2 decimals: values of 10.10 and 2.333 give 12.43. An
    /// empty list gives 0.
    /// </summary>
    public static double SumTotalValue(this List<TransactionItem> list)
    {
        return double.Round(list.Aggregate(0.0, (total, next) => total += next.Value), 2);
    }

    /// <summary>
    /// Quantity and discount totals are returned unrounded.
    /// </summary>
    public static double SumTotalQty(this List<TransactionItem> list)
    {
        return list.Aggregate(0.0, (Qty, next) => Qty += next.Qty);
    }

    public static double SumTotalDiscout(this List<TransactionItem> list)
    {
        return list.Aggregate(0.0, (Discount, next) => Discount += next.Discount);
    }

    /// <summary>
    /// Drops lines whose Code equals any ignored entry's ItemId; ParentType and ParentId are not
    /// consulted.
    /// </summary>
    public static List<TransactionItem> RemoveIgnoredItems(this List<TransactionItem> list,
        List<PromotionConfigItem> ignoredList)
    {
        return list.Where(item => !ignoredList.Where(ignoreItem => ignoreItem.ItemId == item.Code).Any()).ToList();
    }
}

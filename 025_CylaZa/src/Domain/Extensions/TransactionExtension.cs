/*
 * Selects a transaction's lines for a promotion. Every filter except GetItemsById applies the same
 * progressive rule: a progressive promotion sees all lines, and otherwise lines flagged
 * AlreadyCalc are dropped. Config items then narrow the set, either by item code alone or by code,
 * family or sub-family according to ParentType. They act as an include list, or as an exclude list
 * when IgnoreList is set. Plain filters return the transaction's own line objects, so changes to
 * them reach the transaction; the grouping variants return new lines that hold only Code and the
 * summed Qty.
 */
using System.Collections.Generic;
using System.Linq;
using CylaZa.Domain.Entities;

namespace CylaZa.Domain.Extensions;

public static class TransactionExtension
{
    /// <summary>
    /// The condition reduces to progressive || !item.AlreadyCalc.
    /// </summary>
    public static List<TransactionItem> GetItemsFilterByProgressive(this Transaction transaction, bool progressive)
    {
        return transaction.Items.Where(item =>
        {
            return progressive || (!progressive && !item.AlreadyCalc);
        }).ToList();
    }

    public static List<TransactionItem> GetItemsFilterByItemsAndProgressive(this Transaction transaction,
        PromotionConfig config)
    {
        return transaction.Items.Where(item =>
        {
            // Matches ItemId against Code only, whatever ParentType holds.
            return (config.Progressive || (!config.Progressive && !item.AlreadyCalc))
                   && config.Items.Where(filterItem =>
                   {
                       return filterItem.ItemId == item.Code;
                   }).Any();
        }).ToList();
    }

    public static List<TransactionItem> GetItemsFilterByItemsFamiliesAndProgressive(this Transaction transaction,
        PromotionConfig config)
    {
        return transaction.Items.Where(item =>
        {
            return (config.Progressive || (!config.Progressive && !item.AlreadyCalc))
                   && config.Items.Any(filterItem =>
                   {
                       // ParentType 0 compares the item code, 1 the family id and 2 the sub-family
                       // id; any other ParentType matches nothing. Example: an entry with
                       // ParentType 1 and ParentId F1 keeps every line whose FamilyId is F1.
                       return (filterItem.ParentType == 0 && filterItem.ItemId == item.Code) ||
                              (filterItem.ParentType == 1 && filterItem.ParentId == item.FamilyId) ||
                              (filterItem.ParentType == 2 && filterItem.ParentId == item.SubFamilyId);
                   });
        }).ToList();
    }

    public static List<TransactionItem> GetItemsFilterByProgressiveAndIgnoringItemsFamilies(
        this Transaction transaction,
        PromotionConfig config)
    {
        return transaction.Items.Where(item =>
        {
            return (config.Progressive || (!config.Progressive && !item.AlreadyCalc))
                   && !config.Items.Where(filterItem =>
                   {
                       return (filterItem.ParentType == 0 && filterItem.ItemId == item.Code) ||
                              (filterItem.ParentType == 1 && filterItem.ParentId == item.FamilyId) ||
                              (filterItem.ParentType == 2 && filterItem.ParentId == item.SubFamilyId);
                   }).Any();
        }).ToList();
    }

    public static List<TransactionItem> GetFilterAll(this Transaction transaction,
        PromotionConfig config)
    {
        // An empty item list places no restriction on lines, so IgnoreList has no effect in that
        // case.
        if (config.Items.Count == 0)
        {
            return transaction.GetItemsFilterByProgressive(config.Progressive);
        }

        // With IgnoreList set, the entries exclude lines; without it, they are the only lines
        // allowed.
        if (config.IgnoreList)
        {
            return transaction.GetItemsFilterByProgressiveAndIgnoringItemsFamilies(config);
        }

        return transaction.GetItemsFilterByItemsFamiliesAndProgressive(config);
    }

    /// <summary>
    /// Groups the kept lines by Code in first-seen order and sums their Qty: lines A×2, A×3 and B×1
    /// give A 5 and B 1. The new items carry no price, value or discount, and AlreadyCalc is false.
    /// </summary>
    public static List<TransactionItem> GetGroupingListFilterItemsAndProgressive(this Transaction transaction,
        PromotionConfig config)
    {
        // Filter & Grouping items
        return transaction.Items.Where(item =>
            {
                return (config.Progressive || (!config.Progressive && !item.AlreadyCalc))
                       && config.Items.Where(filterItem =>
                       {
                           return filterItem.ItemId == item.Code;
                       }).Any();
            }).GroupBy(item => item.Code)
            .Select(group => new TransactionItem { Code = group.Key, Qty = group.Sum(item => item.Qty) }).ToList();
    }

    /// <summary>
    /// Same grouping as above, but lines are chosen by code, family or sub-family per ParentType,
    /// so one family entry can yield several grouped codes.
    /// </summary>
    public static List<TransactionItem> GetGroupingListFilterItemsFamiliesAndProgressive(
        this Transaction transaction,
        PromotionConfig config)
    {
        // Filter by type (Item,Family,Sub-Family) & Grouping items
        return transaction.Items.Where(item =>
            {
                return (config.Progressive || (!config.Progressive && !item.AlreadyCalc))
                       && config.Items.Where(filterItem =>
                           (filterItem.ItemId == item.Code && filterItem.ParentType == 0) ||
                           (filterItem.ParentId == item.FamilyId && filterItem.ParentType == 1) ||
                           (filterItem.ParentId == item.SubFamilyId && filterItem.ParentType == 2)).Any();
            }).GroupBy(item => item.Code)
            .Select(group => new TransactionItem { Code = group.Key, Qty = group.Sum(item => item.Qty) }).ToList();
    }

    /// <summary>
    /// Returns lines with exactly this code that pass the progressive rule; a null itemId matches
    /// lines whose Code is null.
    /// </summary>
    public static List<TransactionItem> GetItemsByIdAndProgressive(this Transaction transaction, string itemId,
        bool progressive)
    {
        return transaction.Items.Where(item => (progressive || (!progressive && !item.AlreadyCalc)) && item.Code == itemId)
            .ToList();
    }

    /// <summary>
    /// Uses the same code match with no AlreadyCalc check, so lines already used are included.
    /// </summary>
    public static List<TransactionItem> GetItemsById(this Transaction transaction, string itemId)
    {
        return transaction.Items.Where(item => item.Code == itemId).ToList();
    }
}

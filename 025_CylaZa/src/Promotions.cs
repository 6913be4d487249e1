/*
 * Takes a transaction and a promotion list as JSON text and returns the calculated result as JSON.
 * Calc turns the promotion root's items array into PromotionConfig objects and deserializes the
 * transaction with camelCase keys. It then passes both to PromotionManager.Calculate and
 * serializes what comes back. The Logger start and finalize calls bracket the whole calculation.
 * GetTypes serializes the result of PromotionDiscovery.GetPromotionTypes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Core;
using CylaZa.Domain.Extensions;
using Bravanor.Promotions.Adapters;

namespace CylaZa;

public class Promotions : IPromotion
{
    /// <summary>
    /// Builds each config field by field through JsonNode casts, so each bool, number and date key
    /// must be present with a fitting JSON kind, or the cast throws.
    /// </summary>
    private static PromotionConfigList ParsePromotionList(JsonNode items)
    {
        var jPromotionList = new PromotionConfigList();
        
        foreach (JsonNode item in items.AsArray())
        {
            var aux = new PromotionConfig
            {
                Id = (string)item!["id"]!,
                Origin = (string)item!["origin"]!,
                Active = (bool)item!["active"]!,
                ValueX = (double)item!["valueX"]!,
                ValueY = (double)item!["valueY"]!,
                DiscountValue = (double)item!["discountValue"]!,
                DiscountPerc = (double)item!["discountPerc"]!,
                TaxIncluded = (bool)item!["taxIncluded"]!,
                QtyX = (double)item!["qtyX"]!,
                QtyY = (double)item!["qtyY"]!,
                Code = (int)item!["code"]!,
                Description = (string)item!["description"]!,
                EndDate = (DateTime)item!["endDate"]!,
                StartDate = (DateTime)item!["startDate"]!,
                Intervalend = (DateTime)item!["intervalend"]!,
                Intervalstart = (DateTime)item!["intervalstart"]!,
                Priority = (int)item!["priority"]!,
                IgnoreList = (bool)item!["ignoreList"]!,
                UseGlobalDiscount = (bool)item!["useGlobalDiscount"]!,
                GroupByProduct = (bool)item!["groupByProduct"]!,
                Progressive = (bool)item!["progressive"]!
            };
            
            // The three nested arrays are turned back into text and deserialized with camelCase
            // names, so their entries use keys such as itemId and parentType; a JSON null here
            // makes AddRange throw.
            aux.Locations.AddRange(Deserializer.FromJson<string[]>(item!["locations"]!.ToString())!);
            aux.Items.AddRange(Deserializer.FromJson<PromotionConfigItem[]>(item!["items"]!.ToString())!);
            aux.Baselines.AddRange(Deserializer.FromJson<PromotionBaseline[]>(item!["baselines"]!.ToString())!);
            jPromotionList.Items.Add(aux);
        }
        return jPromotionList;
    }
    
    /// <summary>
    /// LPWStr marshalling passes both arguments and the result as null-terminated UTF-16 strings
    /// when the method is called through interop.
    /// </summary>
    [return: MarshalAs(UnmanagedType.LPWStr)]
    public string Calc([MarshalAs(UnmanagedType.LPWStr)] string transaction, [MarshalAs(UnmanagedType.LPWStr)] string promotions)
    {
        // Exceptions from parsing or calculation propagate to the caller, but finally still runs
        // DoFinalize, so each DoStart is paired.
        try
        {
            Logger.Instance.DoStart();
            var jRoot = JsonNode.Parse(promotions);
            // The items node is re-parsed from its own text to give a separate node for
            // ParsePromotionList; other keys of the root are ignored.
            var items = JsonNode.Parse(jRoot!["items"]!.ToString())!;
            return Serializer.ToJson(PromotionManager.Calculate(Deserializer.FromJson<Transaction>(transaction)!,
                ParsePromotionList(items)));
        }
        finally
        {
            Logger.Instance.DoFinalize();
        }
        
    }

    [return: MarshalAs(UnmanagedType.LPWStr)]
    public string GetTypes()
    {
        var promotionTypes = PromotionDiscovery.GetPromotionTypes();
        return Serializer.ToJson(promotionTypes);
    }
}

/*
 * Applies every active promotion valid for the transaction's location in ascending Priority,
 * passing the transaction from one adapter to the next so each sees the changes made before it.
 */
using System.Linq;
using CylaZa.Domain.Entities;
using CylaZa.Domain.Extensions;
using Bravanor.Promotions.Adapters;

namespace CylaZa.Domain.Core;

public class PromotionManager
{
    #region Internal Methods

    public static Transaction Calculate(Transaction transaction, PromotionConfigList configs)
    {        
        // The query is lazy, so Count and the foreach each evaluate it. OrderBy is stable, so
        // equal priorities keep list order.
        var actives = configs.Items.Where(item => item.IsActive() && item.Locations.IsValid(transaction.Location)).OrderBy(item=>item.Priority);

        Logger.Instance.Log($"Promoções ativas: {actives.Count()}");

        var result = transaction; 

        var changed = false;

        foreach (var active in actives)
        {
            // Build throws InvalidPromotionConfiguration for an unknown code, which ends the whole
            // calculation.
            var engine = PromotionDiscovery.Build(result, active);

            if (!engine.CanCalculate())
            {
                Logger.Instance.Log(active.Code,"Problema no cadastro da promoção " + active.Description + ". CanCalculate = false");
                continue;
            }                

            result = engine.Calculate(out changed);

            if (!changed)
                continue;

            // Codes 3 and 7 stop the loop only when they actually changed something.
            if (active.Code is 3 or 7) // Fim das transações... e fim do loop
                return result;
        }        
	
        return result;
    }

    #endregion
}

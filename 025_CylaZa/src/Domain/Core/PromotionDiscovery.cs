/*
 * Maps promotion codes to the adapter classes that implement them and builds an adapter for a
 * given configuration. On first use, FillPromotionList scans this assembly for classes in the
 * CylaZa.Adapters.Promotions namespace that implement IPromotionPort. It caches them in a static
 * dictionary keyed by their Promotion attribute code, and both Build and GetPromotionTypes read
 * that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CylaZa.Domain.Entities;
using CylaZa.Ports;

namespace CylaZa.Domain.Core;

public class PromotionDiscovery
{
    #region Private Methods

    /// <summary>
    /// Stays null until the first call to FillPromotionList and is reused after that.
    /// </summary>
    private static Dictionary<int, PromotionData> _instance;

    private static void FillPromotionList()
    {
        if (_instance != null)
            return;

        _instance = new Dictionary<int, PromotionData>();

        const string nspace = "CylaZa.Adapters.Promotions";        

        var types = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => t.IsClass && t.Namespace == nspace &&
                        t.GetInterfaces().Contains(typeof(IPromotionPort)));
        
        foreach (var type in types)
        {
            // A matching class without the Promotion attribute yields null here, and the next line
            // then throws. Two classes with the same code make Add throw.
            var attr = type.GetCustomAttribute<Promotion>();

            _instance.Add(attr.Code, new PromotionData
            {
                Type = type, 
                Description = attr.Description
            });
        }
    }

    #endregion

    #region Internal Methods        

    public static IPromotionPort Build(Transaction transaction, PromotionConfig config)
    {
        try
        {
            FillPromotionList();

            var selected = _instance[config.Code];

            // The adapter needs a public constructor taking a Transaction and a PromotionConfig,
            // as the adapters in the Promotions namespace have.
            return (IPromotionPort)Activator.CreateInstance(selected.Type, transaction, config);
        }
        catch (Exception e)
        {
            // An unknown code (KeyNotFoundException), a scan failure and a constructor failure all
            // surface as InvalidPromotionConfiguration, carrying the inner message.
            throw new InvalidPromotionConfiguration("Invalid promotion. " + e.Message);
        }        
    }

    /// <summary>
    /// Unlike Build, this method does not wrap scan failures.
    /// </summary>
    public static PromotionTypes GetPromotionTypes()        
    {
        var result = new PromotionTypes();

        FillPromotionList();

        result.Items = new PromotionType[_instance.Keys.Count];

        var index = 0;

        foreach (var key in _instance.Keys.OrderBy(i => i))
        {
            var r = new PromotionType
            {
                Code = key
                ,
                Description = _instance[key].Description
            };
            result.Items[index++] = r;
        }

        // The array is first filled in code order and then sorted by Description. OrderBy is
        // stable, so equal descriptions stay in code order.
        result.Items = result.Items.OrderBy(i=>i.Description).ToArray();

        return result;
    }

    #endregion
}

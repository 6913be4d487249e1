/*
 * Groups three denomination lists (internal, dispensable and collected), each with its own total,
 * into one object whose properties can all be reassigned. The constructor stores the arguments as
 * given and never works out a total from its list, so keeping each list and its total in agreement
 * is left to the caller.
 */
using System.Collections.Generic;

namespace PrideVia.Solneren
{
    public class InventoryModel
    {
        public int TotalCentsInternal { get; set; }
        public int TotalCentsDispensable { get; set; }
        public int TotalCentsCollected { get; set; }
        public List<DenominationModel> InternalDenominations { get; set; }
        public List<DenominationModel> DispensableDenominations { get; set; }
        public List<DenominationModel> CollectedDenominations { get; set; }

        public InventoryModel(List<DenominationModel> internalDenominations,
                              List<DenominationModel> dispensableDenominations,
                              List<DenominationModel> collectedDenominations,
                              int totalCentsInternal,
                              int totalCentsDispensable,
                              int totalCentsCollected)
        {
            // The lists are kept by reference, so later changes the caller makes to them show up
            // here.
            InternalDenominations = internalDenominations;
            DispensableDenominations = dispensableDenominations;
            CollectedDenominations = collectedDenominations;
            TotalCentsInternal = totalCentsInternal;
            TotalCentsDispensable = totalCentsDispensable;
            TotalCentsCollected = totalCentsCollected;
        }
    }
}

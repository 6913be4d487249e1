using System.Collections.Generic;

namespace PrideVia.Solneren
{
    /// <summary>
    ///     Represents the inventory information
    /// </summary>
    public class InventoryModel
    {
        /// <summary>
        /// Totals in cents, one for each of the three denomination lists.
        /// </summary>
        public int TotalCentsInternal { get; set; }
        public int TotalCentsDispensable { get; set; }
        public int TotalCentsCollected { get; set; }

        public List<DenominationModel> InternalDenominations { get; set; }
        public List<DenominationModel> DispensableDenominations { get; set; }
        public List<DenominationModel> CollectedDenominations { get; set; }

        /// <summary>
        ///     True when the equipment actually answered the cash-unit inventory command (0x23). A
        ///     failed or unsupported request leaves the three lists empty, which is not the same as the
        ///     machine holding nothing.
        /// </summary>
        public bool CashUnitsReported { get; set; }

        /// <summary>
        /// CashUnitsReported is not a parameter and stays false. The caller must set it after a
        /// real 0x23 answer, or empty lists will read as "not reported".
        /// </summary>
        public InventoryModel(List<DenominationModel> internalDenominations, List<DenominationModel> dispensableDenominations, List<DenominationModel> collectedDenominations, int totalCentsInternal, int totalCentsDispensable, int totalCentsCollected)
        {
            InternalDenominations = internalDenominations;
            DispensableDenominations = dispensableDenominations;
            CollectedDenominations = collectedDenominations;
            TotalCentsInternal = totalCentsInternal;
            TotalCentsDispensable = totalCentsDispensable;
            TotalCentsCollected = totalCentsCollected;
        }
    }
}

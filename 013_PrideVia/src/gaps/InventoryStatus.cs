namespace PrideVia.Solneren.Base
{
    /// <summary>
    /// How the pieces of one denomination lie in the machine, as the device reports it in a denomination's Status;
    /// MainForm colours the inventory buttons by it.
    /// </summary>
    public enum InventoryStatus
    {
        MixedUnknown = 0,
        MixedKnown = 1,
        Uniform = 2,
        SortedWithLoss = 3,
        Feeded = 4,
    }
}

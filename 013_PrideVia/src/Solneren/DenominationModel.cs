/*
 * Holds one value, count and status as settable integers, stored unchanged by the constructor
 * without any range checks.
 */
namespace PrideVia.Solneren
{
    public class DenominationModel
    {
        public int Value { get; set; }
        public int Count { get; set; }
        public int Status { get; set; }
        public DenominationModel(int value, int count, int status)
        {
            Value = value;
            Count = count;
            Status = status;
        }

    }
}

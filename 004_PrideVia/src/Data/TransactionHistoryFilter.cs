/*
 * Holds optional history query criteria; Limit defaults to 500 and SuccessOnly to false.
 */
namespace PrideVia.Data;

public sealed class TransactionHistoryFilter
{
    public DateTime? FromUtc { get; set; }
    public DateTime? ToUtc { get; set; }
    public string? Operation { get; set; }
    public string? EmployeeId { get; set; }
    public bool SuccessOnly { get; set; }
    public int Limit { get; set; } = 500;
}

/*
 * Transaction stages, from Received through Processing to Success, Cancelled or Error.
 */
namespace Bravanor.TPAs.Model;

public enum TransactionStatusEnum
{
    Received,
    Processing,
    Success,
    Cancelled,
    Error
}

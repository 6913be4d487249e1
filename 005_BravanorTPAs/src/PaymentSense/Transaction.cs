/*
 * Holds a transaction type string, set once in the constructor and readable publicly.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.PaymentSense;

public class Transaction
{
    public string TransactionType { get; private set; }

    public Transaction(string type)
    {
        TransactionType = type;
    }
}

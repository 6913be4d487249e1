/*
 * Totals categories; numbering continues implicitly after Debit, so DebitReverse is 3 and
 * CommissionTotals is 9.
 */
namespace lorderio.mpos.framework.payments.data
{
    public enum TotalType
    {
        Credit = 0,
        CreditReverse = 1,
        Debit = 2,
        DebitReverse,
        Declined,
        Failed,
        MerchantTotals,
        OperationTotals,
        FinancialTotals,
        CommissionTotals,
    };
}

/*
 * Declares six methods, each returning a different form type, so callers get forms through an
 * implementation instead of constructing them.
 */
namespace PrideVia.Forms;

public interface IFormFactory
{
     CashInForm CreateCashInForm();
     CollectForm CreateCollectForm();
     DepositForm CreateDepositForm();
     DispenseForm CreateDispenseForm();
     ExchangeForm CreateExchangeForm();
     ReplenishmentForm CreateReplenishmentForm();
}

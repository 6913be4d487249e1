/*
 * Contract implemented by terminal adapters: purchases and refunds in integer cents, period and
 * mode control, connection and cancellation.
 */
namespace Bravanor.TPAs.Interfaces
{
    public interface ITPA
    {
        void Purchase(int cents);

        void Refund(string reference, int returnAmountCents);

        void SupervisorMode();

        void OpenPeriod();

        void ClosePeriod();

        void MaintenanceMode();

        void LastTransaction(string originalId);

        bool Connect();

        bool Cancel();
    }
}

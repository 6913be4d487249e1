using System.Threading.Tasks;

namespace Bravanor.TPAs.Interfaces
{
    /// <summary>
    /// Interface para comunicação com os diversos modelos de TPAs
    /// </summary>
    public interface ITPA
    {
        Task Purchase(int cents);
        Task Refund(string reference, int returnAmountCents);
        Task SupervisorMode();
        Task OpenPeriod();
        Task ClosePeriod();
        Task MaintenanceMode();
        Task LastTransaction(string originalId);
        Task<bool> Connect();
        Task<bool> Cancel();
    }
}

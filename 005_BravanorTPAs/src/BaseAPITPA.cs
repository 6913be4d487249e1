/*
 * Base for API-driven terminal classes. Subclasses must implement Purchase and Refund. Every other
 * operation defaults to reporting success on the shared state, with a message saying the function
 * is not available on this TPA, and then completes at once. Connect defaults to true, so callers
 * treat the terminal as connected with no handshake.
 */
using Bravanor.TPAs.Interfaces;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs
{
    public abstract class BaseAPITPA: BaseTPA, ITPA
    {
        public abstract Task Purchase(int cents);
        public abstract Task Refund(string reference, int returnAmountCents);

        protected BaseAPITPA(TPAModelEnum tpaModel): base(tpaModel)
        {

        }
        public virtual Task<bool> Connect()
        {
            _state.Success("Função não disponível neste TPA");
            return Task.FromResult(true);
        }
        public virtual Task ClosePeriod()
        {
            _state.Success("Função não disponível neste TPA");
            return Task.CompletedTask;
        }

        public virtual Task LastTransaction(string originalId)
        {
            _state.Success("Função não disponível neste TPA");
            return Task.CompletedTask;
        }

        public virtual Task MaintenanceMode()
        {
            _state.Success("Função não disponível neste TPA");
            return Task.CompletedTask;
        }

        public virtual Task OpenPeriod()
        {
            _state.Success("Função não disponível neste TPA");
            return Task.CompletedTask;
        }

        public virtual Task SupervisorMode()
        {
            _state.Success("Função não disponível neste TPA");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns false and leaves the state alone, so callers see that nothing was cancelled
        /// unless a subclass overrides it.
        /// </summary>
        public virtual Task<bool> Cancel()
        {
            return Task.FromResult(false);
        }
    }
}

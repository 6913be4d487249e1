using Bravanor.TPAs.Interfaces;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs
{
    /// <summary>
    /// Base for terminals driven through the cloud payment API. Only Purchase and Refund must be
    /// implemented; every other terminal operation defaults to a success state with a not-available
    /// message.
    /// </summary>
    public abstract class BaseAPITPA: BaseTPA, ITPA
    {
        public abstract void Purchase(int cents);
        public abstract void Refund(string reference, int returnAmountCents);

        protected BaseAPITPA(TPAModelEnum tpaModel): base(tpaModel)
        {

        }
        /// <summary>
        /// Reports success rather than failure, so callers treat an API terminal as always
        /// connected.
        /// </summary>
        public virtual bool Connect()
        {
            _state.Success("Função não disponível neste TPA");
            return true;
        }
        public virtual void ClosePeriod()
        {
            _state.Success("Função não disponível neste TPA");
        }

        public virtual void LastTransaction(string originalId)
        {
            _state.Success("Função não disponível neste TPA");
        }

        public virtual void MaintenanceMode()
        {
            _state.Success("Função não disponível neste TPA");
        }

        public virtual void OpenPeriod()
        {
            _state.Success("Função não disponível neste TPA");
        }

        public virtual void SupervisorMode()
        {
            _state.Success("Função não disponível neste TPA");
        }

        /// <summary>
        /// Cancellation is not supported here; returning false tells the caller nothing was
        /// cancelled.
        /// </summary>
        public virtual bool Cancel()
        {
            return false;
        }
    }
}

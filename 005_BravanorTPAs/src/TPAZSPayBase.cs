using Bravanor.TPAs.EvraRa.Response;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs
{
    /// <summary>
    /// Base of the terminals paid through the EvraRa gateway: reads the gateway's payment, refund and status replies
    /// into the terminal state.
    /// </summary>
    public abstract class TPAZSPayBase : BaseAPITPA
    {
        protected TPAZSPayBase(TPAModelEnum tpaModel) : base(tpaModel)
        {
        }

        protected bool ParsePaymentResponse(EvraRaPaymentResponse response)
        {
            if (response != null && response.Response != null)
            {
                switch (response.Response.StatusCode)
                {
                    // The payment is accepted and must now be polled; the state shows that it is
                    // waiting.
                    case 201:
                        _state.Processing("AGUARDA PAGAMENTO");
                        return true;
                    case 400:
                    case 422:
                        _state.Failure("FALHA NO PAGAMENTO");
                        if (response.Response.Content.Errors != null)
                        {
                            _logger.Error(response.Response.Content.Errors.FirstOrDefault().Message);
                        }
                        return false;
                    case 401:
                        _state.Failure("FALHA NO PAGAMENTO");
                        _logger.Error(response.Response.StatusMessage);
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Same rules as the payment parser, but 201 sets no state, because the refund caller reports
        /// progress itself.
        /// </summary>
        protected bool ParseRefundResponse(EvraRaRefundResponse response)
        {
            if (response != null && response.Response != null)
            {
                switch (response.Response.StatusCode)
                {
                    case 201:
                        return true;
                    case 400:
                    case 422:
                        _state.Failure("FALHA NA DEVOLUÇÃO");
                        if (response.Response.Content.Errors != null)
                        {
                            _logger.Error(response.Response.Content.Errors.FirstOrDefault().Message);
                        }
                        return false;
                    case 401:
                        _state.Failure("FALHA NA DEVOLUÇÃO");
                        _logger.Error(response.Response.StatusMessage);
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Both 200 and 201 count as a readable status; other codes return false, so the caller
        /// receives null.
        /// </summary>
        protected bool ParseStatusResponse(EvraRaStatusResponse response)
        {
            if (response != null && response.Response != null)
            {
                switch (response.Response.StatusCode)
                {
                    case 200:
                    case 201:
                        return true;
                    case 400:
                        _state.Failure("FALHA NO PAGAMENTO");
                        if (response.Response.Content.Errors != null)
                        {
                            _logger.Error(response.Response.Content.Errors.FirstOrDefault().Message);
                        }
                        return false;
                    case 401:
                        _state.Failure("FALHA NO PAGAMENTO");
                        _logger.Error(response.Response.StatusMessage);
                        return false;
                }
            }

            return false;
        }
    }
}

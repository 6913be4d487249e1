/*
 * Runs a Viva Wallet purchase or refund through VivaWalletService and reports progress and outcome
 * through the ITPAState given at construction. Purchase creates an order, then polls its info and
 * maps the returned state id to success or failure, with the order code as content. Refund makes a
 * single call and checks its Success flag. Both methods catch every exception, log it and report
 * it as a connection failure, so the returned Task completes without throwing.
 */
using System;
using System.Threading.Tasks;

namespace Bravanor.TPAs.VivaWallet
{
    public class TPAVivaWallet : BaseAPITPA
    {
        /// <summary>
        /// Built in the constructor with the inherited logger and used for every call. The request
        /// supplies the language and source codes for purchases.
        /// </summary>
        private VivaWalletService _service;
        private Model.TPARequestVivaWallet _request;

        public TPAVivaWallet(Model.TPARequestVivaWallet request, Model.ITPAState state) :
            base(Model.TPAModelEnum.VIVAWALLET)
        {
            _state = state;
            _request = request;
            _service = new VivaWalletService(_logger);
        }

        /// <summary>
        /// The amount arrives in cents and is passed to the service unchanged.
        /// </summary>
        public override async Task Purchase(int cents)
        {
            try
            {
                _state.Processing("INICIA PAGAMENTO");

                // The order code is nullable. When it is null or not above zero, the service refused
                // the order.
                var orderCode = await _service.Purchase(cents, _request.LanguageCode, _request.SourceCode);

                // A null orderCode compares false here, so the .Value read below only happens when
                // a code exists.
                if (orderCode > 0)
                {
                    bool inOperation = true;
                    int count = 0;

                    while(inOperation && count < 5)
                    {
                        var info = await _service.GetOrderInfo(orderCode.Value);

                        if (info != null)
                        {
                            switch(info.StateId)
                            {
                                case 0:
                                    _state.Processing($"AGUARDA PAGAMENTO");
                                    // Goes straight back to polling without reaching count++, so
                                    // waiting replies do not use up the five attempts.
                                    continue;
                                case 1:
                                    // States 1, 2, 3 and any other id each end the method, and
                                    // every one of them sets the order code as the state content
                                    // first.
                                    _state.SetContent($"{info.OrderCode}").Failure("Expired");
                                    inOperation = false;
                                    return;
                                case 2:
                                    _state.SetContent($"{info.OrderCode}").Failure("Canceled");
                                    inOperation = false;
                                    return;
                                case 3:
                                    _state.SetContent($"{info.OrderCode}").Success("SUCESSO");
                                    inOperation = false;
                                    return;
                                default:
                                    _state.SetContent($"{info.OrderCode}").Failure($"FALHA NO PAGAMENTO");
                                    inOperation = false;
                                    return;
                            }
                        }

                        // Only a null info reply gets here. Every non-null state either returns or
                        // continues before this line.
                        count++;
                    }
                }

                // Reached after five null order-info replies, or when the service refused the order.
                _state.Failure($"FALHA NO PAGAMENTO");
            }
            catch (Exception exception)
            {
                // Only the exception message is logged and reported, not the stack trace.
                _logger.Information("==EXCEPTION_ONPURCHASE==" + exception.Message);
                _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + exception.Message);
            }
        }

        /// <summary>
        /// returnAmountCents is passed to the service unchanged, and reference identifies what is
        /// refunded there.
        /// </summary>
        public override async Task Refund(string reference, int returnAmountCents)
        {
            try
            {
                _state.Processing("INICIA DEVOLUÇÃO");

                var response = await _service.Refund(reference, returnAmountCents);

                // No response (the service refused the call) is a failed refund too.
                if (response != null && response.Success)
                {
                    _state.Success("SUCESSO");
                }
                else
                    _state.Failure("FALHA NA DEVOLUÇÃO");
            }
            catch (Exception exception)
            {
                _logger.Information("==EXCEPTION_ONREFUND==" + exception.Message);
                _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + exception.Message);
            }
        }
    }
}

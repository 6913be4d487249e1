/*
 * Runs payments and refunds against the VivaWallet service synchronously and reports progress and
 * outcome through the shared ITPAState. Purchase creates an order, then polls its state and maps
 * the numeric state to success or failure, storing the order code as content. Refund reports the
 * Success flag of its single reply. Each method blocks on the async service calls and turns any
 * exception into a failure whose text includes the exception message.
 */
using Serilog;
using System;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.VivaWallet;

public class TPAVivaWallet : BaseAPITPA
{
    private VivaWalletService _service;
    private TPARequestVivaWallet _request;

    public TPAVivaWallet(
        TPARequestVivaWallet request,
        ITPAState state)
        : base(TPAModelEnum.VIVAWALLET)
    {
        _state = state;
        _request = request;

        // The service receives the logger inherited from BaseAPITPA.
        _service = new VivaWalletService(_logger);
    }

    public override void Purchase(int cents)
    {
        try
        {
            _state.Processing("INICIA PAGAMENTO");

            var result = _service.Purchase(cents, _request.LanguageCode, _request.SourceCode).GetAwaiter().GetResult();

            // result is a nullable order code; the lifted comparison makes both null and any code
            // of 0 or less skip polling.
            if (result > 0)
            {
                var looping = true;
                var tries = 0;

                // A poll counts toward the five tries only when the state is not 0 or no status
                // came back; state 0 uses continue, which skips tries++, and no delay separates
                // polls.
                while (looping && tries < 5)
                {
                    var status = _service.GetOrderInfo(result.Value).GetAwaiter().GetResult();

                    if (status is not null)
                    {
                        switch (status.StateId)
                        {
                            case 0:
                                //awaiting payment
                                _state.Processing("AGUARDA PAGAMENTO");
                                continue;
                            case 1:
                                //expired
                                _state.SetContent(status.OrderCode.ToString()).Failure("Expired");
                                looping = false;
                                return;
                            case 2:
                                //canceled
                                _state.SetContent(status.OrderCode.ToString()).Failure("Canceled");
                                looping = false;
                                return;
                            case 3:
                                //sucess
                                _state.SetContent(status.OrderCode.ToString()).Success("SUCESSO");
                                looping = false;
                                return;
                            default:
                                _state.SetContent(status.OrderCode.ToString()).Failure("FALHA NO PAGAMENTO");
                                looping = false;
                                return;
                        }
                    }

                    // A null status counts as a try, so five null replies in a row end in the
                    // failure below.
                    tries++;
                }

                _state.Failure("FALHA NO PAGAMENTO");
            }
        }
        catch (Exception ex)
        {
            // Both catch blocks log at Information level rather than Error.
            _logger.Information("==EXCEPTION_ONPURCHASE==" + ex.Message);
            _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + ex.Message);
        }
    }

    public override void Refund(string reference, int returnAmountCents)
    {
        try
        {
            _state.Processing("INICIA DEVOLUÇÃO");

            var result = _service.Refund(reference, returnAmountCents).GetAwaiter().GetResult();

            if (result is not null)
            {
                if (result.Success)
                {
                    _state.Success("SUCESSO");
                }
                else
                {
                    _state.Failure("FALHA NA DEVOLUÇÃO");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Information("==EXCEPTION_ONREFUND==" + ex.Message);
            _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + ex.Message);
        }
    }

}

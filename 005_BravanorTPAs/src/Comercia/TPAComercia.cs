/*
 * Adapts the generic terminal operations to a Comercia service reached at the request's API URL.
 * The constructor builds one ComerciaService and chooses a language pack, and each operation then
 * makes one synchronous service call. Results go back only through the injected ITPAState:
 * Processing before the call, then Success or Failure after it, with receipts stored through
 * SetContent. Connect runs the service's Init, but the other operations do not check whether it
 * succeeded. Connection and status messages are fixed Portuguese text, while every other message
 * comes from the language pack.
 */
using System;
using System.Threading.Tasks;
using Serilog.Core;
using Bravanor.Commons;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Comercia
{
    /// <summary>
    /// Classe responsável por toda a comunicação deste serviço com os TPAs que usam SDk da Comercia
    /// </summary>
    public class TPAComercia : BaseAPITPA
    {
        // service for communication
        private ComerciaService _service;
        /// <summary>
        /// Supplies the state message texts and is chosen once in the constructor from
        /// request.LanguageCode.
        /// </summary>
        private TPALanguagePack _languagePack;

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="request"></param>
        /// <param name="state"></param>
        public TPAComercia(TPARequestComercia request, ITPAState state) : base(TPAModelEnum.COMERCIA)
        {
            // Only _state is assigned here; _logger comes from the base class, whose constructor
            // runs before this body, and is handed to the service.
            _state = state;
            _service = new ComerciaService(request.ApiUrl, _logger);
            _languagePack = ZSLocalization.GetLanguage<TPALanguagePack>(request.LanguageCode);
        }

        /// <summary>
        /// Executa a sincronização para este tpa
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> Connect()
        {
            // When Init fails, the error text is both logged and reported to the state, and
            // Connect returns false instead of throwing.
            if (!_service.Init("user", "8vh#pioW^66_".Decrypt(170), out string error))
            {
                _logger.Information("==EXCEPTION_ONCONNECT== " + error);
                _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Execução do Fecho do Periodo
        /// </summary>
        /// <returns></returns>
        public override async Task ClosePeriod()
        {
            // Closure reports no Processing step first; the outcome goes straight to Success, or
            // to Failure with the service error appended to the pack's ERROR text.
            if (_service.Closure(out string error))
                _state.Success(_languagePack.SUCCESS);
            else
                _state.Failure(_languagePack.ERROR + error);

            // The service call is synchronous, so awaiting an already completed task only keeps
            // the async override, and the work is done before the caller resumes.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Repete a ultima transação de um pagamento anterior
        /// </summary>
        public override async Task LastTransaction(string originalId)
        {
            // Processing is reported before the blocking service call so the state shows progress
            // while the terminal works.
            _state.Processing(_languagePack.PAYMENT);

            // On success the receipt is stored before Success is reported, and signatureNeeded
            // only selects which success text is sent.
            if (_service.LastTransaction(originalId, out string receipt, out bool signatureNeeded, out string error))
            {
                _state.SetContent(receipt);

                if (signatureNeeded)
                    _state.Success(_languagePack.SIGNATURE_NEEDED);
                else
                    _state.Success(_languagePack.SUCCESS);
            }
            else
            {
                _logger.Information("==ERROR_ONPURCHASE== " + error);
                _state.Failure(_languagePack.ERROR + error);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Refunds the given reference and passes the pack's REFUND text to the service; unlike
        /// Purchase, no receipt is stored in the state.
        /// </summary>
        public override async Task Refund(string reference, int returnAmountCents)
        {
            _state.Processing(_languagePack.PAYMENT);

            // Cents become currency units by decimal division, so 1250 gives 12.50m with no
            // integer truncation; ZSRoundTo then receives the current culture's
            // CurrencyDecimalDigits, so the argument depends on the machine's culture.
            if (_service.Refund(ZSMath.ZSRoundTo((decimal)returnAmountCents / 100, System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits), reference, _languagePack.REFUND, out string error))
                _state.Success(_languagePack.SUCCESS);
            else
            {
                _logger.Information("==ERROR_ONREFUND== " + error);
                _state.Failure(_languagePack.ERROR + error);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Realiza um pedido de pagamento ao TPA da Comercia
        /// </summary>
        public override async Task Purchase(int cents)
        {
            _state.Processing(_languagePack.PAYMENT);

            // Uses the same amount conversion as Refund, so 999 cents passes 9.99m; the out
            // parameters come back in the order receipt, error, signatureNeeded.
            if (_service.Payment(ZSMath.ZSRoundTo((decimal)cents / 100, System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits), _languagePack.PAYMENT, out string receipt, out string error, out bool signatureNeeded))
            {
                _state.SetContent(receipt);

                if (signatureNeeded)
                    _state.Success(_languagePack.SIGNATURE_NEEDED);
                else
                    _state.Success(_languagePack.SUCCESS);
            }
            else
            {
                _logger.Information("==ERROR_ONPURCHASE== " + error);
                // On failure the error and receipt are kept together in the content, and because
                // SetContent returns the state, Failure is chained onto that same object.
                _state.SetContent(error + " : " + receipt).Failure(_languagePack.ERROR + " : " + error);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Verifica o status do servico
        /// </summary>
        /// <returns>Verdadeiro quando o servico esta ativo</returns>
        protected bool GetStatus(bool onlyActivate = false)
        {
            bool inService = _service.GetStatus(out string error);

            if (inService)
            {
                _logger.Information("==NOTIFY_IN_SERVICE==");
                _state.Processing("EM SERVIÇO");
            }
            else
            {
                _logger.Information("==NOTIFY_OUT_OF_SERVICE== " + error);
                _state.Failure("FORA DE SERVIÇO");
            }

            return inService;
        }
    }
}

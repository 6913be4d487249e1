/*
 * Adapts the terminal service to the common TPA operations by turning its bool results into calls
 * on the ITPAState object. Each operation calls Processing before the request, then Success or
 * Failure with texts from the language pack picked by the request's language code. Amounts arrive
 * in integer cents and are converted to currency units before they are sent.
 */
using System.Threading;
using Bravanor.Commons;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Comercia
{
    public class TPAComercia : BaseAPITPA
    {
        private ComerciaService _service;
        private TPALanguagePack _languagePack;

        public TPAComercia(TPARequestComercia request, ITPAState state) : base(TPAModelEnum.COMERCIA)
        {
            _state = state;
            _service = new ComerciaService(request.ApiUrl, _logger);
            _languagePack = ZSLocalization.GetLanguage<TPALanguagePack>(request.LanguageCode, "");
        }

        public bool Connect()
        {
            var username = "user";
            // Login uses a fixed username and a password decrypted from a stored value. On
            // failure, the device message is logged and passed to Failure.
            var password = ZSCryptography.Decrypt("ENCRYPTED_PASSWORD_PLACEHOLDER", 170);
            if (!_service.Init(username, password, out var msgError))
            {
                _logger.Information("==EXCEPTION_ONCONNECT== " + msgError);
                _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + msgError);
                return false;
            }

            return true;
        }

        public override void ClosePeriod()
        {
            if (_service.Closure(out var msgError))
            {
                _state.Success(_languagePack.SUCCESS);
            }
            else
            {
                _state.Failure(_languagePack.ERROR + msgError);
            }
        }

        public void LastTransaction(string originalId)
        {
            _state.Processing(_languagePack.PAYMENT);
            // A signature-needed result still counts as Success, but with a different message. The
            // ticket id is stored as content before either outcome.
            if (_service.LastTransaction(originalId, out var transactionData, out var signature, out var msgError))
            {
                _state.SetContent(transactionData);
                if (signature)
                {
                    _state.Success(_languagePack.SIGNATURE_NEEDED);
                    return;
                }
                _state.Success(_languagePack.SUCCESS);
            }
            else
            {
                _logger.Information("==ERROR_ONPURCHASE== " + msgError);
                _state.Failure(_languagePack.ERROR + msgError);
            }
        }

        public override void Refund(string reference, int returnAmountCents)
        {
            _state.Processing(_languagePack.PAYMENT);
            // Cents become currency units rounded to the current culture's currency decimal
            // digits, so 1250 cents with 2 digits gives 12.50. The reference names the transaction
            // to refund.
            if (_service.Refund(
                    ZSMath.ZSRoundTo((decimal)returnAmountCents / 100,
                        Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalDigits), reference,
                    _languagePack.REFUND, out var msgError))
            {
                _state.Success(_languagePack.SUCCESS);
            }
            else
            {
                _logger.Information("==ERROR_ONREFUND== " + msgError);
                _state.Failure(_languagePack.ERROR + msgError);
            }
        }

        public override void Purchase(int cents)
        {
            _state.Processing(_languagePack.PAYMENT);
            if (_service.Payment(
                    ZSMath.ZSRoundTo((decimal)cents / 100,
                        Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalDigits),
                    _languagePack.PAYMENT, out var id, out var msgError, out var signature))
            {
                // The id is stored as content before the state is set to Success.
                _state.SetContent(id);
                if (signature)
                {
                    _state.Success(_languagePack.SIGNATURE_NEEDED);
                    return;
                }

                _state.Success(_languagePack.SUCCESS);
            }
            else
            {
                _logger.Information("==ERROR_ONPURCHASE== " + msgError);
                // On failure, the content holds the error plus the id. The id is still empty here
                // because Payment fills it only on success.
                _state.SetContent(msgError + " : " + id).Failure(_languagePack.ERROR + " : " + msgError);
            }
        }

        /// <summary>
        /// Reports in-service through Processing and out-of-service through Failure, and returns
        /// the same bool.
        /// </summary>
        protected bool GetStatus(bool onlyActivate = false)
        {
            var status = _service.GetStatus(out var msgError);
            if (status)
            {
                _logger.Information("==NOTIFY_IN_SERVICE==");
                _state.Processing("EM SERVIÇO");
            }
            else
            {
                _logger.Information("==NOTIFY_OUT_OF_SERVICE== " + msgError);
                _state.Failure("FORA DE SERVIÇO");
            }

            return status;
        }
    }
}

/*
 * Runs MBConnect purchases and refunds. It converts cents to currency amounts, calls
 * MBConnectService, and reports progress and outcome through the ITPAState. After a successful
 * purchase, identifiers and original-transaction fields from the payment reply are serialized to a
 * JSON string and set as the state's content. Refund expects that same JSON string back as its
 * reference. Exceptions from either operation are logged and reported as a connection failure
 * instead of being rethrown.
 */
using Newtonsoft.Json;
using System;
using Bravanor.TPAs.Constants;
using Bravanor.TPAs.Ingenico;
using Bravanor.TPAs.Model;
#pragma warning disable CS8619 // A nulabilidade de tipos de referência do valor não corresponde ao tipo de destino.
namespace Bravanor.TPAs.MBConnect
{
    public class TPAMBConnect : BaseAPITPA
    {
        private MBConnectService _service;

        /// <summary>
        /// _logger is handed to the service as it stands after the base constructor has run.
        /// </summary>
        public TPAMBConnect(TPARequestMBConnect request, ITPAState state) : base(TPAModelEnum.MBCONNECT)
        {
            _state = state;
            _service = new MBConnectService(request.DeviceIP, _logger);
        }

        public override void Purchase(int cents)
        {
            try
            {
                // Decimal division keeps cents exact: 1999 becomes 19.99. Integer division would
                // have produced 19.
                decimal amount = ((decimal)cents / 100);

                _state.Processing("COMUNICAÇÃO");

               
                var transactionRef = GenerateBase64Id();

                var resp = _service.Payment(transactionRef, amount);

                var tentativas = 0;
                // Success needs a reply with PaymentData and a TransactionId, and a ResultStatus
                // exactly equal to "SUCCESS" (case-sensitive).
                if (resp != null && resp.PaymentData != null && resp.TransactionId != null)
                {
                    if (resp.PaymentData.ResultStatus == "SUCCESS")
                    {
                        // The JSON built by ParsePaymentResponse is what Refund must later receive
                        // as its reference string.
                        _state.SetContent(ParsePaymentResponse(resp)).Success("PAGAMENTO EFETUADO");
                    }
                    else
                    {
                        _state.Failure("==PAGAMENTO NÃO EFETUADO== ");
                    }
                }
                else if (tentativas >= 8)
                {
                    _state.Failure("==PAGAMENTO NÃO EFETUADO== TIMEOUT");
                }
                else
                {
                    _state.Failure("==PAGAMENTO NÃO EFETUADO== ");
                }
            }
            catch (Exception ex)
            {
                _logger.Information("==EXCEPTION_ONPURCHASE==" + ex.Message);

                _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + ex.Message);
            }
        }

        /// <summary>
        /// A GUID's 16 bytes encode to 24 Base64 characters ending in "==". Trimming leaves 22, and
        /// the first 10 are kept, which may include '+' or '/'.
        /// </summary>
        private static string GenerateBase64Id()
        {
         return  Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=')[..10];
        }

        public override void Refund(string reference, int returnAmountCents)
        {
            try
            {
                // This uses double, unlike Purchase's decimal, because MBConnectService.Refund
                // takes a double; 1999 becomes about 19.99.
                var returnAmount = (double)returnAmountCents / 100;

                _state.Processing("COMUNICAÇÃO");

                // reference must be the JSON produced by ParsePaymentResponse. Input that does not
                // deserialize, or that yields null, makes an exception that the catch below
                // reports with the connection-error prefix.
                var transactionToClean = LoadFromString(reference);

                
                var resp = _service.Refund(transactionToClean.TransactionId, returnAmount, transactionToClean.Reference, transactionToClean.OriginalTransactionData);
                

                // A missing reply and a non-SUCCESS status give the same failure text, so the two
                // cannot be told apart from the state.
                if (resp != null && resp.RefundData != null)
                {
                   

                    if (resp.RefundData.ResultStatus == "SUCCESS")
                    {
                        _state.Success("DEVOLUÇÃO EFETUADA");
                    }
                    else
                    {
                        _state.Failure("DEVOLUÇÃO NÃO EFETUADA");
                    }
                }
                else
                {
                    _state.Failure("DEVOLUÇÃO NÃO EFETUADA");
                }
                
            }
            catch (Exception ex)
            {
                _logger.Information("==EXCEPTION_ONREFUND==" + ex.Message);

                _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + ex.Message);
            }
        }

        private MBConnectPaymentDataToSave LoadFromString(string reference)
        {
            var decoded = JsonConvert.DeserializeObject<MBConnectPaymentDataToSave>(reference);
            return decoded;
        }

        /// <summary>
        /// Purchase calls this only after checking that PaymentData and TransactionId are non-null,
        /// and the code relies on that. Only the fields needed to rebuild OriginalTransactionData
        /// for a later refund are copied.
        /// </summary>
        private string ParsePaymentResponse(MBConnectPaymentResponse response)
        {

            var tosave = new MBConnectPaymentDataToSave()
            {
                TransactionId = response.TransactionId,
                Reference = response.PaymentData.Reference,

                OriginalTransactionData = new OriginalTransactionData()
                {
                   


                    AuthorizationType = response.PaymentData.AuthorizationType,
                    DccInitiatorId = response.PaymentData.DccInitiatorId,
                    PaymentType = response.PaymentData.PaymentType,
                    
                    PhoneNumberUsedInMBWayPayment = response.PaymentData.PhoneNumberUsedInMBWayPayment,
                    SdkId = response.PaymentData.SdkId,
                    ServerDateTime = response.PaymentData.ServerDateTime,
                    ServerId = response.PaymentData.ServerId,
                    TransactionType = response.PaymentData.TransactionType
                }
            };

            var toreturn = JsonConvert.SerializeObject(tosave);
            return toreturn;
        }
    }



}

/*
 * Runs payments and refunds against an MBConnect device reached by IP through MBConnectService and
 * reports each outcome to the shared ITPAState. After a successful purchase, the identifiers of
 * the payment are serialized to JSON and handed to the state as content. Refund expects that same
 * JSON as its reference and deserializes it to address the original transaction. Exceptions from
 * either operation are logged and reported as a failure that includes the exception message.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Bravanor.Commons.Context;
using Bravanor.TPAs.Ingenico;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.MBConnect
{
    public class TPAMBConnect : BaseAPITPA
    {
        MBConnectService _service;
        public TPAMBConnect(TPARequestMBConnect request, ITPAState state) : base(TPAModelEnum.MBCONNECT) 
        {
            _state = state;
            // The service is created once per instance from the request's device IP.
            _service = new MBConnectService(request.DeviceIP, _logger);
        }

        public override async Task Purchase(int cents)
        {
            try
            {
                // Dividing by 100m keeps the value exact, so 1999 cents becomes 19.99.
                decimal dValue = cents / 100m;
                _state.Processing("COMUNICAÇÃO");

                string base64String = GenerateBase64Id();

                MBConnectPaymentResponse response = await _service.Payment(base64String, dValue);
                var count = 0;
                // A response counts only when it carries payment data and a transaction id; only
                // the SUCCESS status stores content and reports success.
                if (response != null && response.PaymentData != null && response.TransactionId != null)
                {
                    if (response.PaymentData.ResultStatus == "SUCCESS")
                    {
                        _state.SetContent(ParsePaymentResponse(response)).Success("PAGAMENTO EFETUADO");
                    }
                    else
                    {
                        _state.Failure("==PAGAMENTO NÃO EFETUADO== " );
                    }
                }
                else if (count >= 8)
                {
                    _state.Failure("==PAGAMENTO NÃO EFETUADO== TIMEOUT");
                }
                else
                {
                    _state.Failure("==PAGAMENTO NÃO EFETUADO== " );
                }            
            }
            catch (Exception ex)
            {
                _logger.Information("==EXCEPTION_ONPURCHASE==" + ex.Message);
                _state.Failure("ERRO DE LIGAÇÃO AO TPA: " + ex.Message);
            }
        }

        /// <summary>
        /// A GUID's 16 bytes encode to 24 Base64 characters ending in '=='; after trimming, the
        /// first 10 of the remaining 22 are used, so the id may contain '+' or '/'.
        /// </summary>
        private static string GenerateBase64Id()
        {
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Substring(0, 10);
        }

        public override async Task Refund(string reference, int returnAmountCents)
        {
            try
            {
             
                // The refund amount is passed as a double, so 1999 cents gives 19.99.
                double returnAmount = returnAmountCents / 100.0;
                _state.Processing("COMUNICAÇÃO");
                // reference must be the JSON written by ParsePaymentResponse; if it does not
                // deserialize into a usable object, the exception is reported through the catch
                // below.
                MBConnectPaymentDataToSave data = LoadFromString(reference);
                
                MBConnectRefundResponse response = await _service.Refund(data.TransactionId, returnAmount
                    , data.Reference, data.OriginalTransactionData);
                if (response != null && response.RefundData != null)
                {
                    if (response.RefundData.ResultStatus == "SUCCESS")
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
          return JsonConvert.DeserializeObject<MBConnectPaymentDataToSave>(reference);
        }


        /// <summary>
        /// Keeps the transaction id, the reference and the original transaction details that Refund
        /// later sends back to the service.
        /// </summary>
        private string ParsePaymentResponse(MBConnectPaymentResponse response)
        {
            MBConnectPaymentDataToSave data = new MBConnectPaymentDataToSave
            {
                TransactionId = response.TransactionId,
                Reference = response.PaymentData.Reference,
                OriginalTransactionData = new OriginalTransactionData
                {
                    AuthorizationType = response.PaymentData.AuthorizationType,
                    DccInitiatorId = response.PaymentData.DccInitiatorId,
                    PaymentType = response.PaymentData.PaymentType,
                    PhoneNumberUsedInMBWayPayment = response.PaymentData.PhoneNumberUsedInMBWayPayment,
                    SdkId = response.PaymentData.SdkId,
                    ServerDateTime = response.PaymentData.ServerDateTime,
                    ServerId = response.PaymentData.ServerId,
                    TransactionType = response.PaymentData.TransactionType,
                }
            };
            
            return JsonConvert.SerializeObject(data);
        }



    }


}

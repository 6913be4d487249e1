/*
 * Carries the outcome of one terminal operation: StatusCode 1 with "OK" means success, and 0 with
 * a message means failure. Every new instance starts as a success until SetError is called.
 * Program serialises this object into mpos_response.json.
 */
using lorderio.mpos.framework.payments.data;
using System;

namespace TellaTia
{
    public class OperationResponse
    {
      
        public int StatusCode { get; set; } = 1;
        public String StatusMessage { get; set; } = "OK";


        public PaymentResult PaymentResult { get; set; }


        public OperationResponse()
        {
            SetSuccess();
        }

        public void SetError(String error)
        {
            StatusCode = 0;
            StatusMessage = error;
        }

        public void SetSuccess()
        {
            StatusCode = 1;
            StatusMessage = "OK";
        }


        public bool IsSuccess()
        {
            return StatusCode == 1;
        }

        public bool IsFailed()
        {
            return !IsSuccess();
        }


        public override string ToString()
        {
            return string.Format("OperationResult(StatusCode={0}, StatusMessage={1})", StatusCode, StatusMessage);
        }
    }
}

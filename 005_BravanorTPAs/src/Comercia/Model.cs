/*
 * Plain data types for a payment service exchange: a login pair, a payment request filled through
 * its constructor, and responses whose JSON field names are bound with Newtonsoft attributes. A
 * payment response adds an order id and a ticket to the shared result code and message. The
 * closure response nests Report, Operation, Payload and PayloadReport, so its ticket array sits at
 * Report.Operation.Payload.Report.Transactions. Those nested types carry no attributes and rely on
 * Newtonsoft's default name matching.
 */
using Newtonsoft.Json;

namespace Bravanor.TPAs.Comercia
{
    public class ComerciaLogin
    {
        public string User { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Values are stored exactly as given, with no checks, so null or empty strings pass
        /// through to whatever serializes the object.
        /// </summary>
        public ComerciaLogin(string user, string password)
        {
            User = user;
            Password = password;
        }
    }

    public class ComerciaPaymentRequest
    {
        public string OrderId { get; set; }
        public decimal Amount { get; set; }
        public string Description { get; set; }

        public ComerciaPaymentRequest(string orderId, decimal amount, string description)
        {
            OrderId = orderId;
            Amount = amount;
            Description = description;
        }
    }

    public class ComerciaBaseResponse
    {
        [JsonProperty("resultCode")]
        public int ResultCode { get; set; }

        [JsonProperty("resultMessage")]
        public string ResultMessage { get; set; }
    }

    public class ComerciaPaymentResponse : ComerciaBaseResponse
    {
        [JsonProperty("orderId")]
        public string OrderId { get; set; }

        [JsonProperty("ticket")]
        public PaymentTicket Ticket { get; set; }
    }

    public class PaymentTicket
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Status")]
        public string Status { get; set; }

        [JsonProperty("SignatureIndicator")]
        public int SignatureIndicator { get; set; }
    }

    public class ComerciaClosureResponse
    {
        public Report Report { get; set; }
    }

    public class PayloadReport
    {
        public PaymentTicket[] Transactions { get; set; }
    }
    public class Payload
    {
        public PayloadReport Report { get; set; }
    }
    public class Operation
    {
        public Payload Payload { get; set; }
    }
    public class Report
    {
        public Operation Operation { get; set; }
    }
}

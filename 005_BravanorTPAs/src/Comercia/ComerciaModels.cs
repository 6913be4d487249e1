using Newtonsoft.Json;
using System;

namespace Bravanor.TPAs.Comercia
{
    public class ComerciaLogin
    {
        /// <summary>
        /// Username
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Default contructor
        /// </summary>
        /// <param name="user">Username</param>
        /// <param name="password">Password</param>
        public ComerciaLogin(string user, string password)
        {
            User = user;
            Password = password;
        }
    }

    /// <summary>
    /// No JsonProperty attributes, so the serialized keys are "OrderId", "Amount" and "Description"
    /// exactly as declared.
    /// </summary>
    public class ComerciaPaymentRequest
    {
        /// <summary>
        /// Id da operação única
        /// </summary>
        public string OrderId { get; set; }

        /// <summary>
        /// Valor total da operação
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Descrição da transação
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Default contructor
        /// </summary>
        /// <param name="orderId">Order Identification</param>
        /// <param name="amount">Total amount of the operation</param>
        /// <param name="description">Description of the transactiom</param>
        public ComerciaPaymentRequest(string orderId, decimal amount, string description)
        {
            OrderId = orderId;
            Amount = amount;
            Description = description;
        }
    }



    /// <summary>
    /// The service treats ResultCode 0 as success, except device init, which expects 1000.
    /// </summary>
    public class ComerciaBaseResponse { 
        /// <summary>
        /// Código de Operação: 0-sucesso , 3000 a 3999 - erro
        /// </summary>
        [JsonProperty("resultCode")]
        public int ResultCode { get; set; }

        /// <summary>
        /// Descrição do Código de Operação
        /// </summary>
        [JsonProperty("resultMessage")]
        public string ResultMessage { get; set; }
    }

    /// <summary>
    /// Payment Ticket
    /// </summary>
    public class ComerciaPaymentResponse : ComerciaBaseResponse
    {
        /// <summary>
        /// Id da operação única
        /// </summary>
        [JsonProperty("orderId")]
        public string OrderId { get; set; }

        /// <summary>
        /// Dados da transação realizada
        /// </summary>
        [JsonProperty("ticket")]
        public PaymentTicket Ticket { get; set; }
    }

    

    /// <summary>
    /// Payments Ticket
    /// </summary>
    public class PaymentTicket
    {
        /// <summary>
        /// Id único do pagamento/devolução
        /// </summary>
        [JsonProperty("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Estado final do pagamento/devolução: 0- sucesso, 1001 - Erro,1002-Cancelado
        /// </summary>
        [JsonProperty("Status")]
        public string Status { get; set; }

        /// <summary>
        /// Devoe ser indicado ao cliente que assine o talão da loja: [1 - Sim, 0 - Não]
        /// </summary>
        [JsonProperty("SignatureIndicator")]
        public int SignatureIndicator { get; set; }
    }

    /// <summary>
    /// Closure reply nests Report, then Operation, Payload, Report and Transactions. Without
    /// JsonProperty, Newtonsoft matches these names case-insensitively.
    /// </summary>
    public class ComerciaClosureResponse : ComerciaBaseResponse
    {
        /// <summary>
        /// Relatório com resumo do fecho
        /// </summary>
        public Report Report { get; set; }
    }

    /// <summary>
    /// Each closure entry reuses the PaymentTicket shape, so Id, Status and SignatureIndicator are
    /// read from the same keys.
    /// </summary>
    public class PayloadReport
    {
        /// <summary>
        /// Array com informação do resumo dos totais do fecho de todas as operações indicado por tipo de cartão.
        /// </summary>
        public PaymentTicket[] Transactions { get; set; }
    }

    public class Payload
    {
        /// <summary>
        /// Descrição das transações no data set executadas no dia actual.
        /// </summary>
        public PayloadReport Report { get; set; }
    }

    public class Operation
    {
        /// <summary>
        /// Payload
        /// </summary>
        public Payload Payload { get; set; }
    }

    /// <summary>
    /// Object that holds the operation status on devices.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// This Report and PayloadReport are distinct types sharing the JSON key "Report" at
        /// different depths.
        /// </summary>
        public Operation Operation { get; set; }
    }
}

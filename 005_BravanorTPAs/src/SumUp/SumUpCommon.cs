/*
 * Defines the JSON shapes sent to and read back from a SumUp terminal service, serialized with
 * Newtonsoft.Json under the snake_case names set by JsonProperty. Each request wraps a client id,
 * a transaction id and a fixed data_type of "json_object" around a data object. That data object
 * carries the merchant id plus the fields for one operation, and the constructors fill the whole
 * envelope in one step. Status replies are read as a nested chain, Response to Content to
 * service_response to payload, and the payload holds the transaction ids and status.
 * SumUpDevicePairResponse and SumUpDeviceInfo carry no JsonProperty names, so they bind by
 * property name.
 */
using System;
using System.Collections.Generic;
using Bravanor.TPAs.EvraRa.Request;
using Newtonsoft.Json;

namespace Bravanor.TPAs.SumUp
{
    /// <summary>
    /// Envelope fields shared by the requests that derive from it; unlike the device classes they
    /// have no defaults and stay null until a constructor sets them.
    /// </summary>
    public class SumUpRequestBase
    {
        [JsonProperty("zs_client_id")]
        public string ZsClientId { get; set; }
        [JsonProperty("zs_transaction_id")]
        public string ZsTransactionId { get; set; }
        [JsonProperty("data_type")]
        public string DataType { get; set; }
    }
    /// <summary>
    /// Request body for registering a device with a pairing code; the property initializers are
    /// overwritten by the constructor.
    /// </summary>
    public class SumUpDevicePost
    {
        [JsonProperty("zs_client_id")]
        public string ZsClientId { get; set; } = string.Empty;
        [JsonProperty("zs_transaction_id")]
        public string ZsTransactionId { get; set; } = string.Empty;
        [JsonProperty("data_type")]
        public string DataType { get; set; } = string.Empty;
        [JsonProperty("data")]
        public SumUpDevicePostData Data { get; set; } = new SumUpDevicePostData();

        public SumUpDevicePost(string zsClientId, string zsTransactionId, string? pairingCode, string? merchantId, string deviceName)
        {
            ZsClientId = zsClientId;
            // A null transaction id is replaced by a fresh GUID string, so each request carries an
            // id even when the caller has none.
            ZsTransactionId = zsTransactionId ?? Guid.NewGuid().ToString().Replace("{", "").Replace("}", "");
            DataType = "json_object";
            // A null pairing code or merchant id replaces the empty-string default, so those
            // fields can be serialized as null.
            Data = new SumUpDevicePostData
            {
                PairingCode = pairingCode,
                MerchantId = merchantId,
                Name = deviceName
            };
        }
    }

    public class SumUpDevicePostData
    {
        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; } = string.Empty;
        [JsonProperty("pairing_code")]
        public string PairingCode { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

    }

    /// <summary>
    /// Request body for looking up a terminal by serial number under a merchant; SumUpDeviceDel
    /// reuses the same fields.
    /// </summary>
    public class SumUpDeviceGet
    {
        [JsonProperty("zs_client_id")]
        public string ZsClientId { get; set; } = string.Empty;
        [JsonProperty("zs_transaction_id")]
        public string ZsTransactionId { get; set; } = string.Empty;
        [JsonProperty("data_type")]
        public string DataType { get; set; } = string.Empty;
        [JsonProperty("data")]
        public SumUpDeviceGetData Data { get; set; } = new SumUpDeviceGetData();

        public SumUpDeviceGet(string zsClientId, string zsTransactionId, string terminalSerialNumber, string merchantId)
        {
            ZsClientId = zsClientId;
            ZsTransactionId = zsTransactionId ?? Guid.NewGuid().ToString().Replace("{", "").Replace("}", "");
            DataType = "json_object";
            Data = new SumUpDeviceGetData
            {
                TerminalSerialNumber = terminalSerialNumber,
                MerchantId = merchantId
            };
        }
    }

    public class SumUpDeviceGetData
    {
        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; } = string.Empty;
        /// <summary>
        /// This JSON name has no underscore, unlike the other keys in these requests.
        /// </summary>
        [JsonProperty("terminalserialnumber")]
        public string TerminalSerialNumber { get; set; } = string.Empty;
    }


    /// <summary>
    /// Delete request with exactly the fields and constructor logic of SumUpDeviceGet; only the
    /// type differs, so the operation is told apart by type.
    /// </summary>
    public class SumUpDeviceDel : SumUpDeviceGet
    {
        public SumUpDeviceDel(string zsClientId, string zsTransactionId, string terminalSerialNumber, string merchantId)
            : base(zsClientId, zsTransactionId, terminalSerialNumber, merchantId)
        {
        }
    }

    public class EvraRaSumUpRequestRefund
    {
        // core values
        [JsonProperty("zs_client_id")]
        public string ZsClientId { get; set; }

        [JsonProperty("zs_transaction_id")]
        public string ZsTransactionId { get; set; }

        [JsonProperty("data_type")]
        public string DataType { get; set; }

        [JsonProperty("data")]
        public EvraRaSumUpRequestRefundData Data { get; set; }


        /// <summary>
        /// The transaction id passed in becomes zs_transaction_id directly, with no GUID fallback
        /// like the device requests have.
        /// </summary>
        public EvraRaSumUpRequestRefund(string zsClientId, string terminalSerialNumber, string merchantId, string transactionId, decimal amount)
        {
            ZsClientId = zsClientId;
            ZsTransactionId = transactionId;
            DataType = "json_object";
            Data = new EvraRaSumUpRequestRefundData
            {
                MerchantId = merchantId,
            };
        }
    }

    public class EvraRaSumUpRequestRefundData
    {
        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }

    }

    public class SumUpStatusRequest : SumUpRequestBase
    {
        [JsonProperty("data")]
        public SumUpRequestDataStatus Data { get; set; }


        /// <summary>
        /// The transaction type is sent as the enum member's name through ToString, so renaming a
        /// member changes the value sent in the JSON.
        /// </summary>
        public SumUpStatusRequest(string zsClientId, string transactionId, string merchantId, TransactionType transactiontype)
        {
            ZsClientId = zsClientId;
            ZsTransactionId = transactionId;
            DataType = "json_object";
            Data = new SumUpRequestDataStatus
            {
                MerchantId = merchantId,
                TransactionType = transactiontype.ToString()
            };
        }
    }

    public class SumUpRequestDataStatus
    {
        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }

        [JsonProperty("transaction_type")]
        public string TransactionType { get; set; }
    }

    /// <summary>
    /// Plain result object with no JSON names; IsPaired starts false, and TerminalId and
    /// ErrorMessage stay null unless set.
    /// </summary>
    public class SumUpDevicePairResponse
    {
        public bool IsPaired { get; set; } = false;
        public string? TerminalId { get; set; }
        public string? ErrorMessage { get; set; }
    }

    /// <summary>
    /// Wraps the device list found under the "items" key.
    /// </summary>
    public class SumUpDevicesListResponse
    {
        [JsonProperty("items")]
        public List<SumUpDeviceInfo> Items { get; set; }
    }

    public class SumUpDeviceInfo
    {
        public string DeviceId { get; set; }
        public string DeviceIdentifier { get; set; }
        public string Status { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Outer layer of a status reply; deserializing walks Response, Content, service_response and
    /// payload in that order, and any layer missing from the JSON leaves its property null.
    /// </summary>
    public class EvraRaStatusResponseSumUp
    {
        [JsonProperty("Response")]
        public ResponseStatusDataSumUp Response { get; set; }
    }
    public class ResponseStatusDataSumUp : EvraRa.Response.ResponseBaseData
    {
        [JsonProperty("Content")]
        public ContentDataStatusSumUp Content { get; set; }
    }

    public class ContentDataStatusSumUp : EvraRa.Response.ContentBaseData
    {
        [JsonProperty("service_response")]
        public ServiceResponseStatusSumUp ServiceResponse { get; set; }
    }

    public class ServiceResponseStatusSumUp
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("event_type")]
        public string EventType { get; set; }
        [JsonProperty("payload")]
        public PayloadSumUp Payload { get; set; }
    }

    /// <summary>
    /// Innermost status data; status is kept as a raw string, so callers compare text values.
    /// </summary>
    public class PayloadSumUp
    {
        [JsonProperty("client_transaction_id")]
        public string ClientTransactionId { get; set; }
        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("transaction_id")]
        public string TransactionId { get; set; }
    }

}

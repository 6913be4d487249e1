/*
 * Defines the JSON shapes exchanged with a card-payment API. It covers request bodies for orders,
 * payment intents and refunds, and replies for orders, payments, refunds, terminals, locations and
 * errors. Newtonsoft.Json attributes fix each wire field name, and request types preset fixed
 * values so a caller fills only amounts, currency and identifiers. Two terminal properties derive
 * a display state and a label from nullable fields.
 */
namespace Bravanor.TPAs.Revolut
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// Every new order carries the partner name "VelsaTo" unless it is overwritten.
    /// </summary>
    public class RevolutMetadata
    {
        [JsonProperty("pos_partner_name")]
        public string PosPartnerName { get; set; } = "VelsaTo";
    }

    /// <summary>
    /// A new request already carries channel "pos", manual capture, "eat_in" fulfilment and a
    /// metadata object, so serializing it after setting only Amount and Currency still sends all of
    /// these fields.
    /// </summary>
    public class RevolutOrderCreateRequest
    {
        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("channel")]
        public string Channel { get; set; } = "pos";

        /// <summary>
        /// This field is left out of the JSON when null. Other nullable fields here, such as
        /// description, are written as null under default serializer settings.
        /// </summary>
        [JsonProperty("location_id", NullValueHandling = NullValueHandling.Ignore)]
        public string? LocationId { get; set; }

        [JsonProperty("capture_mode")]
        public string CaptureMode { get; set; } = "manual";

        [JsonProperty("description")]
        public string? Description { get; set; }

        [JsonProperty("fulfilment_type")]
        public string FulfilmentType { get; set; } = "eat_in";

        /// <summary>
        /// Starts as a fresh object, so metadata is sent unless a caller replaces it.
        /// </summary>
        [JsonProperty("metadata")]
        public RevolutMetadata Metadata { get; set; } = new RevolutMetadata();
    }

    public class RevolutOrderResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

    public class RevolutTerminal
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("online")]
        public bool? Online { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("serial_number")]
        public string? SerialNumber { get; set; }

        /// <summary>
        /// Online takes precedence when present: true gives "online" and false gives "offline".
        /// Status is used only when Online is missing, with an empty string if Status is null too.
        /// </summary>
        public string Estado => Online.HasValue ? (Online.Value ? "online" : "offline") : Status ?? string.Empty;
        /// <summary>
        /// A blank or whitespace Name falls back to SerialNumber, then Id, then an empty string;
        /// for example Name " ", SerialNumber null and Id "t1" yield "t1".
        /// </summary>
        public string NomeVisivel => string.IsNullOrWhiteSpace(Name) ? (SerialNumber ?? Id ?? string.Empty) : Name;
    }

    public class RevolutTerminalsResponse
    {
        [JsonProperty("terminals")]
        public List<RevolutTerminal> Terminals { get; set; } = new List<RevolutTerminal>();
    }

    /// <summary>
    /// ErrorCode and Error carry no JSON name, so Newtonsoft.Json maps them by property name. They
    /// default to 0 and an empty string.
    /// </summary>
    public class RevolutTerminalsListResponse
    {
        public int ErrorCode { get; set; }

        public string Error { get; set; } = string.Empty;

        /// <summary>Lista de terminais (campo API Revolut: items).</summary>
        [JsonProperty("items")]
        public List<RevolutTerminalInfo> Items { get; set; } = new List<RevolutTerminalInfo>();
    }

    public class RevolutTerminalInfo
    {
        public string? DeviceId { get; set; }
        public string? DeviceIdentifier { get; set; }
        public string? Status { get; set; }
        public string? Name { get; set; }
    }

    public class RevolutLocationAddress
    {
        [JsonProperty("street_line_1")]
        public string? StreetLine1 { get; set; }

        [JsonProperty("city")]
        public string? City { get; set; }
    }

    public class RevolutLocation
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("address")]
        public RevolutLocationAddress? Address { get; set; }
    }

    public class RevolutLocationsListResponse
    {
        public int ErrorCode { get; set; }

        public string Error { get; set; } = string.Empty;

        /// <summary>Lista de locais (campo API Revolut: items).</summary>
        [JsonProperty("items")]
        public List<RevolutLocationInfo> Items { get; set; } = new List<RevolutLocationInfo>();
    }

    /// <summary>
    /// Address here is one string, unlike RevolutLocation, whose Address is a street-and-city
    /// object.
    /// </summary>
    public class RevolutLocationInfo
    {
        public string? Id { get; set; }

        public string? Name { get; set; }

        public string? Address { get; set; }
    }

    public class RevolutPaymentIntentCreateRequest
    {
        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("terminal_id")]
        public string TerminalId { get; set; }
    }

    public class RevolutPaymentIntentResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("order_id")]
        public string? OrderId { get; set; }

        [JsonProperty("state")]
        public string? State { get; set; }

        [JsonProperty("payment_id")]
        public string? PaymentId { get; set; }
    }

    public class RevolutCardInfo
    {
        [JsonProperty("card_brand")]
        public string? CardBrand { get; set; }

        [JsonProperty("last_four")]
        public string? LastFour { get; set; }
    }

    public class RevolutPaymentMethod
    {
        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("card")]
        public RevolutCardInfo? Card { get; set; }
    }

    /// <summary>
    /// Card details sit under PaymentMethod and then Card, and either level may be null, so both
    /// must be checked before reading brand or last four digits.
    /// </summary>
    public class RevolutPaymentResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("order_id")]
        public string? OrderId { get; set; }

        [JsonProperty("state")]
        public string? State { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("currency")]
        public string? Currency { get; set; }

        [JsonProperty("payment_method")]
        public RevolutPaymentMethod? PaymentMethod { get; set; }
    }

    /// <summary>
    /// Description defaults to a fixed refund text, so it is sent even when a caller sets only
    /// amount and currency.
    /// </summary>
    public class RevolutRefundRequest
    {
        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; } = "VelsaTo refund";
    }

    public class RevolutRefundResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("state")]
        public string? State { get; set; }
    }

    /// <summary>
    /// Code is a nullable int, so a body without a code field leaves it null rather than 0.
    /// </summary>
    public class RevolutErrorResponse
    {
        [JsonProperty("code")]
        public int? Code { get; set; }

        [JsonProperty("message")]
        public string? Message { get; set; }
    }
}

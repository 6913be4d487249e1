/*
 * Models the pipe-delimited terminal messages and the JSON bodies exchanged with the payment
 * service. Outgoing requests (TxSaleRequest, TxCancelRequest) are turned into text by Format,
 * which joins their fields with '|' and puts a four-digit length prefix in front. Incoming lines
 * (TxReady, TxCancelResponse) are split on '|' and copied by fixed position. Both parsers first
 * set every field to an empty string, so a short or malformed reply still gives an object with no
 * null fields. The remaining classes only hold data for OAuth token, order and cancel replies.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bravanor.TPAs.VivaWallet;

public class TxReady
{
    public string MsgLength { get; set; }
    public string MsgType { get; set; }
    public string MsgCode { get; set; }
    public string SeqTxnNum { get; set; }

    /// <summary>
    /// Reads the first four '|' fields by position and ignores anything after them. With fewer than
    /// four fields, e.g. "0010|A|B", all four properties stay empty. A null str throws on the Split
    /// call.
    /// </summary>
    public static TxReady Parse(string str)
    {
        TxReady result = new TxReady { MsgLength = string.Empty, MsgType = string.Empty, MsgCode = string.Empty, SeqTxnNum = string.Empty };

        string[] parts = str.Split('|');

        // Length > 3 means at least four fields, so indexes 0 to 3 all exist.
        if (parts is not null && parts.Length > 3)
        {
            result.MsgLength = parts[0];
            result.MsgType = parts[1];
            result.MsgCode = parts[2];
            result.SeqTxnNum = parts[3];
        }
        return result;
    }
}
public class TxSaleRequest
{
    public string? MsgLength { get; set; }
    public string? SessionId { get; set; }
    public string? MsgType { get; set; }
    public string? MsgCode { get; set; }
    public string? UniqueTxnId { get; set; }
    public string? Amount { get; set; }
    public string? MsgOpt { get; set; }

    public string? ISV_Amount { get; set; }
    public string? ISV_ClientId { get; set; }
    public string? ISV_ClientSecret { get; set; }
    public string? ISV_SourceCode { get; set; }

    /// <summary>
    /// Joins 14 fields with '|': six message fields, then four empty placeholders, then the four
    /// ISV_ values. string.Join writes a null property as empty text, so unset fields still keep
    /// their position. The '!' operators only silence nullable warnings. MsgLength is not read
    /// here.
    /// </summary>
    public string Format()
    {
        string[] parts = [
             SessionId!,
             MsgType!,
             MsgCode!,
             UniqueTxnId!,
             Amount!,
             MsgOpt!,

             string.Empty,
             string.Empty,
             string.Empty,
             string.Empty,
             ISV_Amount!,
             ISV_ClientId!,
             ISV_ClientSecret!,
             ISV_SourceCode!
         ];

        string payload = string.Join("|", parts);
        // The prefix is the payload's own length without the prefix, padded to four digits: a
        // 37-character payload becomes "0037|" followed by the payload. PadLeft never truncates,
        // so a payload of 10000 characters or more gets a five-digit prefix.
        payload = payload.Length.ToString().PadLeft(4, '0') + "|" + payload;
        return payload;
    }
}

/// <summary>
/// Newtonsoft attributes map the snake_case keys of an OAuth2 token reply onto these properties.
/// ExpiresIn holds the token lifetime in seconds, as OAuth2 defines it.
/// </summary>
public class OAuth2Response
{
    [JsonProperty("access_token")]
    public string? AccessToken { get; set; }

    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonProperty("token_type")]
    public string? TokenType { get; set; }

    [JsonProperty("scope")]
    public string? Scope { get; set; }
}

public class PaymentOrderResponse
{
    public long OrderCode { get; set; }
}


public class OrderRetrieveResponse
{
    /// <summary>
    /// Static, so one value is shared by all instances; it reads as null until assigned.
    /// </summary>
    public static OrderRetrieveResponse? NullInstance;

    public long OrderCode { get; set; }
    public string? SourceCode { get; set; }
    public List<string>? Tags { get; set; }
    public int TipAmount { get; set; }
    public string? RequestLang { get; set; }
    public string? MerchantTrns { get; set; }
    public string? CustomerTrns { get; set; }
    public int MaxInstallments { get; set; }
    public int RequestAmount { get; set; }
    public DateTime ExpirationDate { get; set; }

    public int StateId { get; set; }
}



public class CancelResponse
{
    public static CancelResponse? NullInstance;
    public long OrderCode { get; set; }
    public int ErrorCode { get; set; }
    public string? ErrorText { get; set; }
    public DateTime TimeStamp { get; set; }
    public string? CorrelationId { get; set; }
    public int EventId { get; set; }

    public bool Success { get; set; }

}

public class TxCancelRequest
{
    public string? MsgLength { get; set; }
    public string? SessionId { get; set; }
    public string? MsgType { get; set; }
    public string? MsgCode { get; set; }
    public string? UniqueTxnId { get; set; }
    public string? Amount { get; set; }
    public string? RefNum { get; set; }
    public string? SourceTerminalId { get; set; }
    public string? TxnDateFrom { get; set; }
    public string? TxnDateTo { get; set; }
    public string? OrderCode { get; set; }
    public string? ShortOrderCode { get; set; }

    /// <summary>
    /// Joins 11 fields in this fixed order; the trailing comma adds no element. As in
    /// TxSaleRequest, MsgLength is not used.
    /// </summary>
    public string Format()
    {
        string[] parts = [
             this.SessionId!,
             this.MsgType!,
             this.MsgCode!,
             this.UniqueTxnId!,
             this.Amount!,
             this.RefNum!,
             this.SourceTerminalId!,
             this.TxnDateFrom!,
             this.TxnDateTo!,
             this.OrderCode!,
             this.ShortOrderCode!,
         ];

        string payload = string.Join("|", parts);
        // Unlike TxSaleRequest, this prefix is one more than the payload length: a 40-character
        // payload gets "0041|". Changing either formula changes the text the terminal receives.
        payload = (payload.Length + 1).ToString().PadLeft(4, '0') + "|" + payload;
        return payload;
    }
}

public class TxCancelResponse
{
    public string? MsgLength { get; set; }
    public string? SeqTxnId { get; set; }
    public string? MsgTypeResp { get; set; }
    public string? MsgCodeResp { get; set; }
    public string? RespCodeResp { get; set; }
    public string? RespMessageResp { get; set; }
    public string? CardTypeResp { get; set; }
    public string? AccNumberResp { get; set; }
    public string? RefNumResp { get; set; }
    public string? AuthCodeResp { get; set; }
    public string? EftTidResp { get; set; }
    public string? OrderCode { get; set; }
    public string? ShortOrderCode { get; set; }
    public string? MerchantReceiptPAN { get; set; }
    public string? CardholderReceiptPAN { get; set; }
    public string? CardholderReceiptText { get; set; }
    public string? TransactionReceiptAcquirerZone { get; set; }
    public string? CardholderName { get; set; }
    public string? CardExpirationDate { get; set; }
    public string? CardholderName_ExpirationDateFlags { get; set; }

    /// <summary>
    /// Every property is set to empty first, so callers can read any field without null checks,
    /// whatever the input.
    /// </summary>
    public static TxCancelResponse Parse(string str)
    {
        TxCancelResponse result = new TxCancelResponse();

        string[] parts = str.Split('|');
        result.MsgLength = string.Empty;
        result.SeqTxnId = string.Empty;
        result.MsgTypeResp = string.Empty;
        result.MsgCodeResp = string.Empty;
        result.RespCodeResp = string.Empty;
        result.RespMessageResp = string.Empty;
        result.CardTypeResp = string.Empty;
        result.AccNumberResp = string.Empty;
        result.RefNumResp = string.Empty;
        result.AuthCodeResp = string.Empty;
        result.EftTidResp = string.Empty;
        result.OrderCode = string.Empty;
        result.ShortOrderCode = string.Empty;
        result.MerchantReceiptPAN = string.Empty;
        result.CardholderReceiptPAN = string.Empty;
        result.CardholderReceiptText = string.Empty;
        result.TransactionReceiptAcquirerZone = string.Empty;
        result.CardholderName = string.Empty;
        result.CardExpirationDate = string.Empty;
        result.CardholderName_ExpirationDateFlags = string.Empty;

        // At least 13 fields fill the transaction block, and the receipt and cardholder fields are
        // read only when there are at least 20. A reply with 15 fields fills indexes 0 to 12 and
        // leaves the seven receipt fields empty. A reply with fewer than 13 fields leaves
        // everything empty.
        if (parts is not null && parts.Length > 12)
        {
            result.MsgLength = parts[0];
            result.SeqTxnId = parts[1];
            result.MsgTypeResp = parts[2];
            result.MsgCodeResp = parts[3];
            result.RespCodeResp = parts[4];
            result.RespMessageResp = parts[5];
            result.CardTypeResp = parts[6];
            result.AccNumberResp = parts[7];
            result.RefNumResp = parts[8];
            result.AuthCodeResp = parts[9];
            result.EftTidResp = parts[10];
            result.OrderCode = parts[11];
            result.ShortOrderCode = parts[12];

            if (parts.Length > 19)
            {
                result.MerchantReceiptPAN = parts[13];
                result.CardholderReceiptPAN = parts[14];
                result.CardholderReceiptText = parts[15];
                result.TransactionReceiptAcquirerZone = parts[16];
                result.CardholderName = parts[17];
                result.CardExpirationDate = parts[18];
                result.CardholderName_ExpirationDateFlags = parts[19];
            }
        }
        return result;
    }

}

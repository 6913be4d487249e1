/*
 * Parses a pipe-delimited sale reply into named string fields by position. The fields cover the
 * response code and message, card and reference data, amounts, currency conversion details and
 * order codes. Each field starts as the empty string, so anything a short reply lacks reads as
 * empty, never null. The first 22 fields are read only when the reply has at least 22 parts, and
 * the four receipt fields only when it has at least 26.
 */
namespace Bravanor.TPAs.VivaWallet;

public class TxSaleResponse
{
    public string MsgLength { get; set; }
    public string SeqTxnId { get; set; }
    public string MsgTypeResp { get; set; }
    public string MsgCodeResp { get; set; }
    public string RespCodeResp { get; set; }
    public string RespMessageResp { get; set; }
    public string CardTypeResp { get; set; }
    public string AccNumberResp { get; set; }
    public string RefNumResp { get; set; }
    public string AuthCodeResp { get; set; }
    public string BatchNumResp { get; set; }
    public string AmountResp { get; set; }
    public string MsgOptResp { get; set; }
    public string TipAmountResp { get; set; }
    public string ForeignAmountResp { get; set; }
    public string ForeignCurrencyCode { get; set; }
    public string ExchangeRateInclMarkupResp { get; set; }
    public string DccMarkupPercentage { get; set; }
    public string DccExchangeDateOfRateResp { get; set; }
    public string EftTidResp { get; set; }
    public string OrderCode { get; set; }
    public string ShortOrderCode { get; set; }
    public string MerchantReceiptPAN { get; set; }
    public string CardholderReceiptPAN { get; set; }
    public string CardholderReceiptText { get; set; }
    public string TransactionReceiptAcquirerZone { get; set; }

    public static TxSaleResponse Parse(string str)
    {
        TxSaleResponse r = new TxSaleResponse();

        // presetting
        r.MsgLength = string.Empty;
        r.SeqTxnId = string.Empty;
        r.MsgTypeResp = string.Empty;
        r.MsgCodeResp = string.Empty;
        r.RespCodeResp = string.Empty;
        r.RespMessageResp = string.Empty;
        r.CardTypeResp = string.Empty;
        r.AccNumberResp = string.Empty;
        r.RefNumResp = string.Empty;
        r.AuthCodeResp = string.Empty;
        r.BatchNumResp = string.Empty;
        r.AmountResp = string.Empty;
        r.MsgOptResp = string.Empty;
        r.TipAmountResp = string.Empty;
        r.ForeignAmountResp = string.Empty;
        r.ForeignCurrencyCode = string.Empty;
        r.ExchangeRateInclMarkupResp = string.Empty;
        r.DccMarkupPercentage = string.Empty;
        r.DccExchangeDateOfRateResp = string.Empty;
        r.EftTidResp = string.Empty;
        r.OrderCode = string.Empty;
        r.ShortOrderCode = string.Empty;
        r.MerchantReceiptPAN = string.Empty;
        r.CardholderReceiptPAN = string.Empty;
        r.CardholderReceiptText = string.Empty;
        r.TransactionReceiptAcquirerZone = string.Empty;

        // str must not be null; an empty string splits into one part and leaves every field empty.
        string[] ent = str.Split('|');

        // Example: 24 parts fill positions 0 to 21 and ignore parts 22 and 23, since the receipt
        // block needs 26 parts; 21 parts leave all fields empty.
        if ((ent != null) && (ent.Length > 21))
        {
            // Mapping is positional only, so the reply must list its fields in exactly this order;
            // amounts and rates stay as raw text.
            r.MsgLength = ent[0];
            r.SeqTxnId = ent[1];
            r.MsgTypeResp = ent[2];
            r.MsgCodeResp = ent[3];
            r.RespCodeResp = ent[4];
            r.RespMessageResp = ent[5];
            r.CardTypeResp = ent[6];
            r.AccNumberResp = ent[7];
            r.RefNumResp = ent[8];
            r.AuthCodeResp = ent[9];
            r.BatchNumResp = ent[10];
            r.AmountResp = ent[11];
            r.MsgOptResp = ent[12];
            r.TipAmountResp = ent[13];
            r.ForeignAmountResp = ent[14];
            r.ForeignCurrencyCode = ent[15];
            r.ExchangeRateInclMarkupResp = ent[16];
            r.DccMarkupPercentage = ent[17];
            r.DccExchangeDateOfRateResp = ent[18];
            r.EftTidResp = ent[19];
            r.OrderCode = ent[20];
            r.ShortOrderCode = ent[21];

            // Parts beyond index 25 are ignored.
            if (ent.Length > 25)
            {
                r.MerchantReceiptPAN = ent[22];
                r.CardholderReceiptPAN = ent[23];
                r.CardholderReceiptText = ent[24];
                r.TransactionReceiptAcquirerZone = ent[25];
            }
        }
        return r;
    }
}

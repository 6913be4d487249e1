/*
 * Parses a pipe-delimited reply into named string fields by position. Every field is first set to
 * the empty string, so fields missing from a short reply read as empty rather than null. Positions
 * 0 to 12 are read only when the reply has at least 13 parts. The seven receipt and cardholder
 * fields at positions 13 to 19 are read only when it has at least 20.
 */
namespace Bravanor.TPAs.VivaWallet;

public class TxCancelResponse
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
    public string EftTidResp { get; set; }
    public string OrderCode { get; set; }
    public string ShortOrderCode { get; set; }
    public string MerchantReceiptPAN { get; set; }
    public string CardholderReceiptPAN { get; set; }
    public string CardholderReceiptText { get; set; }
    public string TransactionReceiptAcquirerZone { get; set; }
    public string CardholderName { get; set; }
    public string CardExpirationDate { get; set; }
    public string CardholderName_ExpirationDateFlags { get; set; }

    public static TxCancelResponse Parse(string str)
    {
        // str must not be null, since Split is called on it directly.
        TxCancelResponse r = new TxCancelResponse();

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
        r.EftTidResp = string.Empty;
        r.OrderCode = string.Empty;
        r.ShortOrderCode = string.Empty;
        r.MerchantReceiptPAN = string.Empty;
        r.CardholderReceiptPAN = string.Empty;
        r.CardholderReceiptText = string.Empty;
        r.TransactionReceiptAcquirerZone = string.Empty;
        r.CardholderName = string.Empty;
        r.CardExpirationDate = string.Empty;
        r.CardholderName_ExpirationDateFlags = string.Empty;

        string[] ent = str.Split('|');

        // Example: a reply split into 15 parts fills the first thirteen fields and leaves the
        // receipt fields empty, since the second block needs 20 parts; a reply of 12 parts leaves
        // every field empty.
        if ((ent != null) && (ent.Length > 12))
        {
            // Fields are mapped purely by position, so the reply's field order must match this
            // list.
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
            r.EftTidResp = ent[10];
            r.OrderCode = ent[11];
            r.ShortOrderCode = ent[12];

            // Parts past index 19 are ignored, and so are parts 13 onward when there are fewer
            // than 20.
            if (ent.Length > 19)
            {
                r.MerchantReceiptPAN = ent[13];
                r.CardholderReceiptPAN = ent[14];
                r.CardholderReceiptText = ent[15];
                r.TransactionReceiptAcquirerZone = ent[16];
                r.CardholderName = ent[17];
                r.CardExpirationDate = ent[18];
                r.CardholderName_ExpirationDateFlags = ent[19];
            }
        }
        return r;
    }
}

/*
 * Serializes sale fields into a pipe-delimited message with a zero-padded length prefix.
 */
namespace Bravanor.TPAs.VivaWallet;

public class TxSaleRequest
{
    public string MsgLength { get; set; }
    public string SessionId { get; set; }
    public string MsgType { get; set; }
    public string MsgCode { get; set; }
    public string UniqueTxnId { get; set; }
    public string Amount { get; set; }
    public string MsgOpt { get; set; }
    public string ISV_Amount { get; set; }
    public string ISV_ClientId { get; set; }
    public string ISV_ClientSecret { get; set; }
    public string ISV_SourceCode { get; set; }

    public string Format()
    {
        // The four empty strings keep ISV_Amount and the three fields after it at positions 10 to
        // 13 of the body.
        string[] ent = new string[] { SessionId, MsgType, MsgCode, UniqueTxnId, Amount, MsgOpt, string.Empty,
                                      string.Empty, string.Empty, string.Empty, ISV_Amount, ISV_ClientId, ISV_ClientSecret, ISV_SourceCode };

        string ret = string.Join("|", ent);
        // Here the prefix counts only the joined body, so a 60-character body gives "0060|".
        ret = ret.Length.ToString().PadLeft(4, '0') + '|' + ret;

        return ret;

    }
}

/*
 * Serializes eleven fields into a pipe-delimited message with a zero-padded length prefix.
 */
namespace Bravanor.TPAs.VivaWallet;

public class TxCancelRequest
{
    public string MsgLength { get; set; }
    public string SessionId { get; set; }
    public string MsgType { get; set; }
    public string MsgCode { get; set; }
    public string UniqueTxnId { get; set; }
    public string Amount { get; set; }
    public string RefNum { get; set; }
    public string SourceTerminalId { get; set; }
    public string TxnDateFrom { get; set; }
    public string TxnDateTo { get; set; }
    public string OrderCode { get; set; }
    public string ShortOrderCode { get; set; }

    public string Format()
    {
        // MsgLength is not part of the body, and null fields join as empty text, so each field
        // keeps its position.
        string[] ent = new string[] { SessionId, MsgType, MsgCode, UniqueTxnId, Amount, RefNum, SourceTerminalId, TxnDateFrom, TxnDateTo, OrderCode, ShortOrderCode };

        string ret = string.Join("|", ent);
        // The prefix counts the body plus one, so a 40-character body gives "0041|" followed by
        // the body; lengths above 9999 produce more than four digits.
        ret = (ret.Length + 1).ToString().PadLeft(4, '0') + '|' + ret;

        return ret;
    }

}

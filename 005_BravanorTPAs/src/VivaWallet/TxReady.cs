/*
 * Parses a pipe-delimited ready message into four string fields, which stay empty unless the reply
 * splits into at least four parts; extra parts are ignored, and str must not be null.
 */
namespace Bravanor.TPAs.VivaWallet;

public class TxReady
{
    public string MsgLength { get; set; }
    public string MsgType { get; set; }
    public string MsgCode { get; set; }
    public string SeqTxnNum { get; set; }

    public static TxReady Parse(string str)
    {
        TxReady r = new TxReady();

        r.MsgLength = string.Empty;
        r.MsgType = string.Empty;
        r.MsgCode = string.Empty;
        r.SeqTxnNum = string.Empty;

        string[] ent = str.Split('|');

        if ((ent != null) && (ent.Length > 3))
        {
            r.MsgLength = ent[0];
            r.MsgType = ent[1];
            r.MsgCode = ent[2];
            r.SeqTxnNum = ent[3];
        }
        return r;
    }

}

namespace Bravanor.TPAs.Model
{
    /// <summary>
    /// The texts the drivers show, read by ZSLocalization from Languages/TPALanguagePack.json.
    /// </summary>
    public class TPALanguagePack
    {
        public string APPROVED { get; set; } = string.Empty;
        public string CANCELLED { get; set; } = string.Empty;
        public string CONNECTING { get; set; } = string.Empty;
        public string CONNECTION_MADE { get; set; } = string.Empty;
        public string DAY_END { get; set; } = string.Empty;
        public string DECLINED { get; set; } = string.Empty;
        public string ERROR { get; set; } = string.Empty;
        public string IN_SERVICE { get; set; } = string.Empty;
        public string NO_TPA_AVAILABLE { get; set; } = string.Empty;
        public string OUT_OF_SERVICE { get; set; } = string.Empty;
        public string PAYMENT { get; set; } = string.Empty;
        public string PIN_ENTRY { get; set; } = string.Empty;
        public string PLEASE_SELECT_TPA { get; set; } = string.Empty;
        public string PLEASE_WAIT { get; set; } = string.Empty;
        public string PRESENT_CARD { get; set; } = string.Empty;
        public string REFUND { get; set; } = string.Empty;
        public string REPLACE_PAPER { get; set; } = string.Empty;
        public string SIGNATURE_NEEDED { get; set; } = string.Empty;
        public string SUCCESS { get; set; } = string.Empty;
        public string TERMINAL_LIST { get; set; } = string.Empty;
        public string TPA_ERROR { get; set; } = string.Empty;
        public string TRANSACTION_FINISHED { get; set; } = string.Empty;
        public string TRANSACTION_STARTED { get; set; } = string.Empty;
        public string UNSUCCESSFUL { get; set; } = string.Empty;
        public string VOID { get; set; } = string.Empty;
        public string WAIT_TPA { get; set; } = string.Empty;
    }
}

namespace lorderio.mpos.framework.helpers.communication.support
{
    /// <summary>
    /// Communication result information.
    /// </summary>
    class CommResult
    {
        public CommStatus Status
        {
            get;
            set;
        }

        /// <summary>
        /// HTTP status when used HTTP.
        /// </summary>
        public int ExternalStatus
        {
            get;
            set;
        }
    }
}

namespace lorderio.mpos.framework.payments.wrapper.callback
{
    /// <summary>
    /// Wrapper used to convert the result returned for written files
    /// </summary>
    public class FileWriteResponseWrapper
    {
        /// <summary>
        /// True only when the file write succeeded.
        /// </summary>
        public bool succeeded { get; set; }
    }
}

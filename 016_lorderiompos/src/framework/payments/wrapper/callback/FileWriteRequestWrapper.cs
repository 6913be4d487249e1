namespace lorderio.mpos.framework.payments.wrapper.callback
{
    /// <summary>
    /// Wrapper used to convert the input parameters received for writing files
    /// </summary>
    public class FileWriteRequestWrapper
    {
        /// <summary>
        /// Property names are the JSON keys this wrapper maps.
        /// </summary>
        public string fileName { get; set; }
        public string content { get; set; }
    }

}

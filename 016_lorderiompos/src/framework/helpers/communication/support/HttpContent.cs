/*
 * Defines an empty class that holds no data and has no behaviour.
 */
namespace lorderio.mpos.framework.helpers.communication.support
{
    class HttpContent
    {
        public HttpContent()
        {
        }
    }
}

/*
 * Pairs an error code with its default message text, both supplied through the constructor.
 */
namespace PrideVia.Solneren
{
    public class ErrorModel
    {
        public string ErrorCode { get; set; }
        public string DefaultErrorMsg { get; set; }

        public ErrorModel(string code, string message)
        {
            ErrorCode = code;
            DefaultErrorMsg = message;
        }
    }
}

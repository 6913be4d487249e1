/*
 * Pairs an error code with a default message, storing both strings unchecked, so either may be
 * null.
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

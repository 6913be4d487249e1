/*
 * One terminal entry from the list reply: id, status and currency.
 */
namespace Bravanor.TPAs.PaymentSense
{
    public class Terminal
    {
        public string Tid { get; set; }
        public string Status { get; set; }
        public string Currency { get; set; }
    }
}

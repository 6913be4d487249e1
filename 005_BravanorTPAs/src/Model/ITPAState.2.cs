/*
 * Receives the progress and outcome of a terminal operation. The Set and Clear methods return an
 * ITPAState so calls can be chained, as in SetContent(...).Failure(...).
 */
namespace Bravanor.TPAs.Model
{
    public interface ITPAState
    {
        string Id { get; set; }
        object SDK { get; set; }


        void Received();

        void Processing(string message);

        void Success(string message);

        void Failure(string message);

        ITPAState SetMerchantReceipt(string merchantReceipt);

        ITPAState SetCustomerReceipt(string customerReceipt);

        ITPAState SetContent(string content);

        ITPAState ClearContent();
    }
}

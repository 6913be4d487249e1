/*
 * Tracks one operation by writing status updates into the shared TPAResponseTransaction.Responses
 * list. Received must come first: it creates the record and stores its Id, and every later call
 * uses that Id to find the record with a linear search. Processing may repeat, while Success and
 * Failure lock the record so later status and content writes are skipped. The receipt setters and
 * ClearContent ignore the lock, and the setters return this so calls can be chained.
 */
namespace Bravanor.TPAs.Model
{
    public class TPAState : ITPAState
    {
        public string? Id { get; set; }
        public object? SDK { get; set; }

        /// <summary>
        /// Failure calls this to blank both receipts to empty strings rather than null.
        /// </summary>
        private void ClearResponseFields(TPAResponse tpaState)
        {
            tpaState.CustomerReceipt = String.Empty;
            tpaState.MerchantReceipt = String.Empty;
        }

        public void Received()
        {
            // The constructor generates the id, and the initializer sets the first message and the
            // Received status.
            TPAResponse tpaResponse = new()
            {
                LastTPAMessage = "Request Received",
                Status = TransactionStatusEnum.Received.ToString(),
            };

            // Keeping this id is what lets every later call on this object find the same record.
            Id = tpaResponse.Id;

            TPAResponseTransaction.Responses!.Add(tpaResponse);
        }

        public void Processing(string message)
        {
            TPAResponse? tpaResponse = TPAResponseTransaction.Responses!.Find(s => s.Id == Id);

            // If no record has this Id, a new one with its own generated id is added, and this
            // object's Id is left unchanged.
            if (tpaResponse == null)
            {
                tpaResponse = new TPAResponse();
                TPAResponseTransaction.Responses.Add(tpaResponse);
            }


            // A record already closed by Success or Failure is not reopened. For example,
            // Processing after Success keeps the status Success and its message.
            if (!tpaResponse.IsLocked)
            {
                tpaResponse.LastTPAMessage = message;
                tpaResponse.Status = TransactionStatusEnum.Processing.ToString();
            }
        }

        public void Success(string message)
        {
            TPAResponse? tpaResponse = TPAResponseTransaction.Responses!.Find(s => s.Id == Id);

            if (tpaResponse == null)
            {
                tpaResponse = new TPAResponse();
                TPAResponseTransaction.Responses.Add(tpaResponse);
            }


            if (!tpaResponse.IsLocked)
            {
                tpaResponse.LastTPAMessage = message;
                tpaResponse.Status = TransactionStatusEnum.Success.ToString();
                // Locking makes this the final status, so later Processing, Success, Failure and
                // SetContent calls leave the record unchanged.
                tpaResponse.IsLocked = true;
            }
        }

        public void Failure(string message)
        {
            TPAResponse? tpaResponse = TPAResponseTransaction.Responses!.Find(s => s.Id == Id);

            if (tpaResponse == null)
            {
                tpaResponse = new TPAResponse();
                TPAResponseTransaction.Responses.Add(tpaResponse);
            }

            if (!tpaResponse.IsLocked)
            {
                tpaResponse.LastTPAMessage = message;
                tpaResponse.Status = TransactionStatusEnum.Error.ToString();
                tpaResponse.IsLocked = true;

                // Receipts are cleared after locking. SetMerchantReceipt and SetCustomerReceipt
                // ignore the lock, so a receipt set after Failure still sticks.
                ClearResponseFields(tpaResponse);
            }
        }

        /// <summary>
        /// Writes the receipt even on a locked record and stores null as given. When no record has
        /// this Id, nothing happens and this object is still returned.
        /// </summary>
        public ITPAState SetMerchantReceipt(string? merchantReceipt)
        {
            TPAResponse? tpaResponse = TPAResponseTransaction.Responses!.Find(s => s.Id == Id);

            if (tpaResponse != null)
            {
                tpaResponse.MerchantReceipt = merchantReceipt;
            }

            return this;
        }

        public ITPAState SetCustomerReceipt(string? customerReceipt)
        {
            TPAResponse? tpaResponse = TPAResponseTransaction.Responses!.Find(s => s.Id == Id);

            if (tpaResponse != null)
            {
                tpaResponse.CustomerReceipt = customerReceipt;
            }

            return this;
        }

        public ITPAState SetContent(string? content)
        {
            TPAResponse? tpaResponse = TPAResponseTransaction.Responses!.Find(s => s.Id == Id);

            // Null content is ignored, so ClearContent is the only way to empty it. A locked
            // record keeps whatever content it already has.
            if (tpaResponse != null && content != null && !tpaResponse.IsLocked)
            {
                tpaResponse.Content = content;
            }

            return this;
        }

        /// <summary>
        /// A string argument binds to the non-generic overload. For other types this overload
        /// stores the value, and a value type is boxed into Content.
        /// </summary>
        public ITPAState SetContent<T>(T content)
        {
            TPAResponse? tpaResponse = TPAResponseTransaction.Responses!.Find(s => s.Id == Id);

            if (tpaResponse != null && content != null && !tpaResponse.IsLocked)
            {
                tpaResponse.Content = content;
            }

            return this;
        }

        /// <summary>
        /// Empties Content regardless of the lock, which makes it the only call that sets Content
        /// back to null.
        /// </summary>
        public ITPAState ClearContent()
        {
            TPAResponse? tpaResponse = TPAResponseTransaction.Responses!.Find(s => s.Id == Id);

            if (tpaResponse != null)
            {
                tpaResponse.Content = null;
            }

            return this;
        }
    }
}

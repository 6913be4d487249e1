/*
 * Holds the status record of one terminal operation. A static list shares all such records across
 * the program, where they are found by Id.
 */
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Bravanor.TPAs.Model
{
    public class TPAResponse
    {
        private string? _lastTPAMessage;

        /// <summary>
        /// Each new response starts with a freshly generated id.
        /// </summary>
        public TPAResponse()
        {
            Id = GenerateId();
        }

        public string? Id { get; set; }

        public string? LastTPAMessage
        {
            get => _lastTPAMessage;
            // Null, empty or whitespace values are dropped so the last real message survives. For
            // example, setting "Done" and then "  " leaves "Done".
            set
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    _lastTPAMessage = value;
                }
            }
        }

        public string? MerchantReceipt { get; set; }
        public string? CustomerReceipt { get; set; }
        public string? Status { get; set; }
        /// <summary>
        /// The setter is internal, so only code in this assembly, such as the TPAState setters, can
        /// fill Content.
        /// </summary>
        public object? Content { get; internal set; }

        /// <summary>
        /// The attribute comes from System.Text.Json, so only that serializer leaves IsLocked out.
        /// </summary>
        [JsonIgnore] public bool IsLocked { get; set; }


        /// <summary>
        /// Base64 of a 16-byte GUID is 24 characters ending in "==". Removing '/', '+' and '='
        /// leaves at most 22 letters and digits.
        /// </summary>
        public string GenerateId() => Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[/+=]", "");
    }

    public static class TPAResponseTransaction
    {
        /// <summary>
        /// Starts as null, so it must be assigned a list before Received or any other TPAState call
        /// runs, because those calls dereference it with '!'.
        /// </summary>
        public static List<TPAResponse>? Responses { get; set; }
    }
}

/*
 * Plain field-only classes for the refund service's JSON. CheckRequest carries its items as a
 * CheckLines array, and code_ean128 appears in both check responses, in CardHolderRequest and in
 * TaxItem.
 */
namespace Travel
{
    // The refund service's request and response bodies; the member names are the JSON names.

    public class CheckRequest
    {
        public string invoice_number;
        public string tourist_passport_country;
        public string tourist_nif;
        public string tourist_birthdate;
        public string tourist_name;
        public string tourist_city;
        public string tourist_country;
        public string tourist_email;
        public string tourist_passport;
        public string tourist_phone;
        public string tourist_street;
        public string hash;
        public CheckLines[] check_lines;
    }

    public class CheckLines
    {
        public string category;
        public string name;
        /// <summary>
        /// Quantity and tax_percent are whole numbers only, while total allows fractions.
        /// </summary>
        public int quantity;
        public string serial;
        public int tax_percent;
        public double total;
    }

    public class CheckResponse
    {
        public string code_ean128;
        public string url_check_ticket;
        public string url_check_a4;
    }

    public class CheckResponseIncomplete
    {
        public string code_ean128;
    }

    public class CardHolderRequest
    {
        public string code_ean128;
        public string tourist_name;
        public string tourist_country;
        public string tourist_passport;
        public bool print;
    }

    public class CardHolderResponse
    {
        public string url;
    }

    /// <summary>
    /// Generic, so the one-field body always serialises under the name code_ean128 whatever type T
    /// is.
    /// </summary>
    public class TaxItem<T>
    {
        public T code_ean128;

        public TaxItem(T code_ean128) { this.code_ean128 = code_ean128; }
    }

    /// <summary>
    /// Generic in the same way, always giving a body with the single name key.
    /// </summary>
    public class ResourceKeyItem<T>
    {
        public T key;

        public ResourceKeyItem(T key) { this.key = key; }
    }
}

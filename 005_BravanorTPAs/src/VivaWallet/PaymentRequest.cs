/*
 * Models the body of a payment order request as a tree of plain objects, with PaymentRequest at
 * the root. Its constructor builds the Customer and every nested collection and options object,
 * and KlarnaOrderOptions and OrderLines build their own children, so a fresh request has no null
 * sub-objects. The only check that runs in code is in Customer.RequestLang, which throws for any
 * language outside a fixed set. The length and pattern rules on DynamicDescriptor are attributes
 * that act only when DataAnnotations validation is run. Amount is required, so callers must set it
 * in an object initializer alongside the constructor argument.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Bravanor.TPAs.VivaWallet;

public class PaymentRequest
{
    /// <summary>
    /// languageCode goes straight into Customer.RequestLang, so an unsupported code such as "it-IT"
    /// makes this constructor throw ArgumentException before Tags or any later member is set.
    /// </summary>
    public PaymentRequest(string languageCode)
    {
        Customer = new()
        {
            RequestLang = languageCode
        };

        Tags = new();
        PaymentMethodFees = new();
        CardTokens = new();
        KlarnaOrderOptions = new();
    }

    public required int Amount { get; set; }
    public string? CustomerTrns { get; set; }
    public Customer Customer { get; set; }
    /// <summary>
    /// The setter accepts any string; these rules are checked only by a DataAnnotations validator,
    /// which would reject "SHOP-01" for the hyphen and any value over 13 characters, while the
    /// empty string passes the pattern.
    /// </summary>
    [MaxLength(13)]
    [RegularExpression("^[a-zA-Z0-9]*$", ErrorMessage = "Dynamic descriptor can only contain Latin characters and numbers.")]
    public string? DynamicDescriptor { get; set; }
    /// <summary>
    /// DefaultValue is metadata only: after construction PaymentTimeout and CurrencyCode are 0
    /// unless a caller assigns them or a serializer setting acts on the attribute.
    /// </summary>
    [DefaultValue(1800)]
    public int PaymentTimeout { get; set; }
    [DefaultValue(978)]
    public int CurrencyCode { get; set; }
    public bool Preauth { get; set; }
    public bool AllowRecurring { get; set; }
    public int MaxInstallments { get; set; }
    public bool ForceMaxInstallments { get; set; }
    public bool PaymentNotification { get; set; }
    public int TipAmount { get; set; }
    public bool DisableExactAmount { get; set; }
    public bool DisableCash { get; set; }
    public bool DisableWallet { get; set; }
    public string? SourceCode { get; set; }
    public string? MerchantTrns { get; set; }
    public List<string> Tags { get; set; }
    public PaymentMethodFees PaymentMethodFees { get; set; }
    public List<string> CardTokens { get; set; }
    public bool IsCardVerification { get; set; }
    public KlarnaOrderOptions KlarnaOrderOptions { get; set; }
}

public class Customer
{
    /// <summary>
    /// Uses the default ordinal string comparer, so matching is case-sensitive: "en-US" passes and
    /// "en-us" does not.
    /// </summary>
    private static readonly HashSet<string> _acceptableLangs = new() { "de-DE", "es-ES", "en-US", "fr-FR", "pt-PT" };

    private string _requestLang;
    public string? Email { get; set; }
    public string? FullName { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }

    public required string RequestLang
    {
        get => _requestLang;
        // Any value not in the set, including null, throws ArgumentException and leaves the
        // previous value in place.
        set
        {
            if (!_acceptableLangs.Contains(value))
            {
                throw new System.ArgumentException("Invalid request language.");
            }
            _requestLang = value;
        }
    }
}

public class PaymentMethodFees
{
    public string? PaymentMethodId { get; set; }
    public int Fee { get; set; }
}

public class KlarnaOrderOptions
{
    public KlarnaOrderOptions()
    {
        Attachment = new();
        BillingAddress = new();
        ShippingAddress = new();
        OrderLines = new();
    }
    public Attachment Attachment { get; set; }
    public Address BillingAddress { get; set; }
    public Address ShippingAddress { get; set; }
    public OrderLines OrderLines { get; set; }
}

public class Attachment
{
    public string? Body { get; set; }
    public string? ContentType { get; set; }
}

public class Address
{
    public string? City { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Title { get; set; }
    public string? Region { get; set; }
    public string? Country { get; set; }
    public string? Attention { get; set; }
    public string? GivenName { get; set; }
    public string? FamilyName { get; set; }
    public string? PostalCode { get; set; }
    public string? StreetAddress { get; set; }
    public string? StreetAddress2 { get; set; }
    public string? OrganizationName { get; set; }
}

public class OrderLines
{
    public OrderLines()
    {
        Subscription = new();
        ProductIdentifiers = new();
    }
    public string? Name { get; set; }
    public string? Type { get; set; }
    public string? TaxRate { get; set; }
    public string? Quantity { get; set; }
    public string? UnitPrice { get; set; }
    public string? ImageUrl { get; set; }
    public string? Reference { get; set; }
    public string? TotalAmount { get; set; }
    public string? ProductUrl { get; set; }
    public string? MerchantData { get; set; }
    public string? QuantityUnit { get; set; }
    public string? TotalTaxAmount { get; set; }
    public string? TotalDiscountAmount { get; set; }
    public Subscription Subscription { get; set; }
    public ProductIdentifiers ProductIdentifiers { get; set; }
}

public class Subscription
{
    public string? Name { get; set; }
    public string? Interval { get; set; }
    public string? IntervalCount { get; set; }
}

public class ProductIdentifiers
{
    public string? Size { get; set; }
    public string? Brand { get; set; }
    public string? Color { get; set; }
    public string? CategoryPath { get; set; }
    public string? GlobalTradeItemNumber { get; set; }
    public string? ManufacturerPartNumber { get; set; }
}

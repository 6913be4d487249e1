/*
 * Models a marketplace order as it is deserialized from JSON: its merchant, customer, fulfilment
 * block, items with options, benefits, payment methods and totals. Properties set to null! are
 * expected in the JSON. Lists and nested objects that start with new() stay empty rather than null
 * when the JSON leaves them out. deliveryAddress also builds the address, city and postal-code
 * strings the POS stores.
 */
namespace FennoRia.Domain.Entities;

// The marketplace's order as its API sends it (the names are its JSON names).
public class Order
{
    public string id { get; set; } = null!;
    public string displayId { get; set; } = null!;
    /// <summary>
    /// Dates stay as the JSON's strings; callers parse them.
    /// </summary>
    public string createdAt { get; set; } = null!;
    public string orderType { get; set; } = null!;
    public string? orderTiming { get; set; }
    public string preparationStartDateTime { get; set; } = null!;
    public merchant merchant { get; set; } = null!;
    public Customer customer { get; set; } = null!;
    /// <summary>
    /// Nullable, so callers must check for null before reading delivery, takeout or indoor.
    /// </summary>
    public delivery? delivery { get; set; }
    public takeout? takeout { get; set; }
    public indoor? indoor { get; set; }
    public List<item> items { get; set; } = new();
    public List<benefit> benefits { get; set; } = new();
    /// <summary>
    /// Named payments but holds a single payment object; its methods list says how the order is
    /// paid.
    /// </summary>
    public payment payments { get; set; } = new();
    public total total { get; set; } = new();
}

public class Customer
{
    public string id { get; set; } = null!;
    public string name { get; set; } = null!;
    public string? documentNumber { get; set; }
    public phone phone { get; set; } = new();
    /// <summary>
    /// Null when the JSON gives no count.
    /// </summary>
    public int? ordersCountOnMerchant { get; set; }
}

public class phone
{
    public string? number { get; set; }
}

public class delivery
{
    public deliveryAddress deliveryAddress { get; set; } = null!;
    public string deliveryDateTime { get; set; } = null!;
}

public class deliveryAddress
{
    public string? streetName { get; set; }
    public string? streetNumber { get; set; }
    public string? neighborhood { get; set; }
    public string? city { get; set; }
    public string? state { get; set; }
    public string? country { get; set; }
    public string? postalCode { get; set; }
    /// <summary>
    /// Starts as an empty coordinates object, so latitude and longitude can be null even though
    /// coordinates itself is not.
    /// </summary>
    public coordinates coordinates { get; set; } = new();

    /// <summary>
    /// The address line the POS keeps: "street, number - neighborhood".
    /// </summary>
    public string InternalAddressFormatted() =>
        $"{streetName}, {streetNumber}" + (string.IsNullOrEmpty(neighborhood) ? "" : " - " + neighborhood);

    /// <summary>
    /// "city - state".
    /// </summary>
    public string CityStateFormatted() => string.IsNullOrEmpty(state) ? city ?? "" : $"{city} - {state}";

    /// <summary>
    /// Keeps only the digits and maps a null code to "", so "01234-567" gives "01234567". The two
    /// parts split before the last three digits: part 1 is "01234" and part 2 is "567". Math.Max
    /// keeps short codes from failing: "12" gives "" and "12".
    /// </summary>
    private string PostalCodeDigits() => new((postalCode ?? "").Where(char.IsDigit).ToArray());

    /// <summary>
    /// The postal code's digits before its last three (the POS keeps a postal code in two parts).
    /// </summary>
    public string PostalCodePart1() => PostalCodeDigits()[..Math.Max(0, PostalCodeDigits().Length - 3)];

    /// <summary>
    /// The postal code's last three digits.
    /// </summary>
    public string PostalCodePart2() => PostalCodeDigits()[Math.Max(0, PostalCodeDigits().Length - 3)..];
}

public class coordinates
{
    public string? latitude { get; set; }
    public string? longitude { get; set; }
}

public class takeout
{
    public string takeoutDateTime { get; set; } = null!;
    public string? observations { get; set; }
}

public class indoor
{
    public string? table { get; set; }
    public string? observations { get; set; }
    public string deliveryDateTime { get; set; } = null!;
}

public class item
{
    public int index { get; set; }
    public string name { get; set; } = null!;
    public decimal unitPrice { get; set; }
    public decimal price { get; set; }
    /// <summary>
    /// Decimal, so fractional quantities deserialize without loss.
    /// </summary>
    public decimal quantity { get; set; }
    public decimal totalPrice { get; set; }
    public string? observations { get; set; }
    public decimal addition { get; set; }
    public decimal discount { get; set; }
    public string? externalCode { get; set; }
    /// <summary>
    /// Defaults to an empty list, so items without options can be looped over without a null check.
    /// </summary>
    public List<subItem> options { get; set; } = new();
}

public class subItem
{
    public string name { get; set; } = null!;
    public decimal price { get; set; }
    public decimal quantity { get; set; }
    public decimal totalPrice { get; set; }
    public string? observations { get; set; }
    public decimal addition { get; set; }
    public decimal discount { get; set; }
    public string? externalCode { get; set; }
}

public class benefit
{
    public string? target { get; set; }
    public decimal value { get; set; }
    public List<sponsorshipValue> sponsorshipValues { get; set; } = new();
}

public class sponsorshipValue
{
    public string? name { get; set; }
    public decimal value { get; set; }
}

public class payment
{
    public List<paymentMethod> methods { get; set; } = new();
}

public class paymentMethod
{
    public string? type { get; set; }
    public string? method { get; set; }
    /// <summary>
    /// Null when the JSON sends no cash block, so read changeFor only after a null check.
    /// </summary>
    public cash? cash { get; set; }
}

public class cash
{
    public decimal changeFor { get; set; }
}

public class total
{
    /// <summary>
    /// Taken as sent; nothing here derives orderAmount from subTotal and deliveryFee.
    /// </summary>
    public decimal orderAmount { get; set; }
    public decimal subTotal { get; set; }
    public decimal deliveryFee { get; set; }
}

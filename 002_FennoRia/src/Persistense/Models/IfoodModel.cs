/*
 * Holds one IfoodModel record as flat settable properties grouped by name prefixes such as
 * Customer, Payments and Delivery, with no logic of its own. Eleven strings start as null behind
 * null! and must be assigned before use. Every number and date is nullable.
 */
using System;

namespace FennoRia.Persistense.Models;

public partial class IfoodModel
{
    public string Reference { get; set; } = null!;

    public string ShortReference { get; set; } = null!;

    public DateTime? CreatedAt { get; set; }

    public string OrderType { get; set; } = null!;

    public string MerchantId { get; set; } = null!;

    public string? PaymentsName { get; set; }

    public string? PaymentsCode { get; set; }

    public decimal? PaymentsValue { get; set; }

    public string CustomerId { get; set; } = null!;

    public string CustomerName { get; set; } = null!;

    public string CustomerContribuinte { get; set; } = null!;

    public string CustomerPhone { get; set; } = null!;

    public int? CustomerOrdersCount { get; set; }

    public decimal? SubTotal { get; set; }

    /// <summary>
    /// SubTotal, DeliveryFee, Voucher and TotalPrice are stored separately, and nothing here
    /// computes TotalPrice from the others.
    /// </summary>
    public decimal? TotalPrice { get; set; }

    public decimal? DeliveryFee { get; set; }

    public string DeliveryAddressFormat { get; set; } = null!;

    public string DeliveryCountry { get; set; } = null!;

    public string? DeliveryState { get; set; }

    public string? DeliveryCity { get; set; }

    /// <summary>
    /// Latitude and longitude are decimal, so a value such as 0.1 is kept exactly rather than
    /// rounded as a double would be.
    /// </summary>
    public decimal? DeliveryLatitude { get; set; }

    public decimal? DeliveryLongitude { get; set; }

    public string? DeliveryNeighborhood { get; set; }

    public string? DeliveryStreetName { get; set; }

    public string? DeliveryStreetNumber { get; set; }

    public string? DeliveryPostalCode { get; set; }

    public DateTime? DeliveryDate { get; set; }

    public int? LocalizerId { get; set; }

    public int? PreparationTime { get; set; }

    public int? TakeOutTime { get; set; }

    public DateTime? TakeOutDate { get; set; }

    public DateTime? PreparationDatetime { get; set; }

    /// <summary>
    /// JsonOrder is one unparsed string, and nothing here reads or validates its contents.
    /// </summary>
    public string? JsonOrder { get; set; }

    public string Status { get; set; } = null!;

    public string? LojaId { get; set; }

    public string? OrderId { get; set; }

    public decimal? Voucher { get; set; }

    public int? PaymentsCodeZs { get; set; }

    /// <summary>
    /// Status and OldStatus are free strings, and no allowed set of values or order of changes is
    /// enforced here.
    /// </summary>
    public string? OldStatus { get; set; }

    public string? CancelCode { get; set; }

    public string? StatusConcluded { get; set; }

    public string? CancelObs { get; set; }

    public int? CodMorada { get; set; }

    public decimal? Troco { get; set; }

    public string? PrintObs { get; set; }

    public string? KitchenObs { get; set; }

    /// <summary>
    /// Agendado is a string rather than a bool or a date, so any text is accepted.
    /// </summary>
    public string? Agendado { get; set; }
}

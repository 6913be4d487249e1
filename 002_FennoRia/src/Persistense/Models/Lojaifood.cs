/*
 * Holds one Lojaifood record. ClientId, ClientSecret, Nome and MerchantId are required strings
 * that start as null behind null!, while the remaining status and validation fields may stay null.
 */
using System;

namespace FennoRia.Persistense.Models;

public partial class Lojaifood
{
    public string ClientId { get; set; } = null!;

    public string ClientSecret { get; set; } = null!;

    public string Nome { get; set; } = null!;

    public string MerchantId { get; set; } = null!;

    public string? Status { get; set; }

    public int Codigo { get; set; }

    public DateTime? LastUpdate { get; set; }

    public string? ValidateDescription { get; set; }

    public int? Reopenable { get; set; }

    public string? ValidateState { get; set; }

    public string? ValidateTitle { get; set; }

    public string? ValidateSubtitle { get; set; }

    /// <summary>
    /// Interruptions and NewInterruption are plain strings, and nothing here parses them or keeps
    /// them consistent.
    /// </summary>
    public string? Interruptions { get; set; }

    public string? NewInterruption { get; set; }
}

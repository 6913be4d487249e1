/*
 * Holds one Entrega record as plain settable properties. Doc is the only required string and
 * starts as null behind null!, so it must be assigned before use. Most other fields are nullable,
 * so an unset value stays null rather than 0.
 */
using System;

namespace FennoRia.Persistense.Models;

public partial class Entrega
{
    public int Numero { get; set; }

    public string Doc { get; set; } = null!;

    public DateTime? Hora { get; set; }

    public int? Entregue { get; set; }

    public int? Estafeta { get; set; }

    public decimal? Valor { get; set; }

    public string? Contacto { get; set; }

    /// <summary>
    /// Obs is raw bytes while Observacoes is a string, and nothing here converts between the two or
    /// keeps them in step.
    /// </summary>
    public byte[]? Obs { get; set; }

    public DateTime? Dataval { get; set; }

    public int? Cliente { get; set; }

    public string? Serie { get; set; }

    public int? Sync { get; set; }

    public string? Morada { get; set; }

    public string? Talao { get; set; }

    public string? Observacoes { get; set; }

    public int? Tipoentrega { get; set; }

    public decimal? Levartroco { get; set; }

    public int? Marcada { get; set; }

    public int? Tipopagamento { get; set; }

    public string? Contribuinte { get; set; }

    public string? Nome { get; set; }

    public int? NumF { get; set; }

    public string? SerieF { get; set; }

    public string? DoctypeF { get; set; }

    public decimal? Taxa { get; set; }

    public int? Mesa { get; set; }

    public DateTime? HoraEstafeta { get; set; }

    public int? Cancelada { get; set; }

    public int? Numpedidocozinha { get; set; }

    public string? Ifood { get; set; }

    public string? LojaIfood { get; set; }

    public string? IfoodFaturou { get; set; }

    /// <summary>
    /// CodMorada shares its name and int? type with IfoodModel.CodMorada, but nothing here enforces
    /// a link between them.
    /// </summary>
    public int? CodMorada { get; set; }
}

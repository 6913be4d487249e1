/*
 * Holds one customer record as plain settable properties with no logic of its own. Nome and Rfid
 * start as null behind null! and must be assigned before use, while the nullable numbers and dates
 * can be left empty, which is distinct from zero.
 */
using System;

namespace FennoRia.Persistense.Models;

public partial class Cliente
{
    /// <summary>
    /// Codigo is a plain int, so a new instance holds 0 there until it is set, whereas Id may stay
    /// null.
    /// </summary>
    public int? Id { get; set; }

    public int Codigo { get; set; }

    public string Nome { get; set; } = null!;

    public string? Morada { get; set; }

    public string? Codpostal { get; set; }

    public string? Codpostal1 { get; set; }

    public string? Localidade { get; set; }

    public string? Telefone { get; set; }

    public string? Fax { get; set; }

    public string? Telemovel { get; set; }

    public string? Email { get; set; }

    public string? Web { get; set; }

    public string? Obs { get; set; }

    public DateTime? Datacriacao { get; set; }

    public decimal? Valormov { get; set; }

    public decimal? Valordivida { get; set; }

    public string? Contribuinte { get; set; }

    public decimal? Limitecredito { get; set; }

    public decimal? Desconto { get; set; }

    public decimal? Saldo { get; set; }

    /// <summary>
    /// Foto keeps raw bytes with no size or format check.
    /// </summary>
    public byte[]? Foto { get; set; }

    public int? Mododesconto { get; set; }

    public int? Impressao { get; set; }

    public DateTime? Datanascimento { get; set; }

    public string? Nomecontacto { get; set; }

    /// <summary>
    /// Bloqueado is an int, not a bool, so any integer is accepted, and it defaults to 0.
    /// </summary>
    public int Bloqueado { get; set; }

    public string Rfid { get; set; } = null!;

    public int? Retencao { get; set; }

    public short? Isento { get; set; }

    public string? Motivo { get; set; }

    public int? Sujeitopassivo { get; set; }

    public int? Ivacaixa { get; set; }

    /// <summary>
    /// Nothing here checks that Ivacaixainicio falls before Ivacaixafim.
    /// </summary>
    public DateTime? Ivacaixainicio { get; set; }

    public DateTime? Ivacaixafim { get; set; }

    public string? Pais { get; set; }

    public string? Matricula { get; set; }

    public int? Imprimeobs { get; set; }

    public decimal? Percentagemretencao { get; set; }

    public int Opcaopagamento { get; set; }

    public string? Obsaviso { get; set; }

    public int? Esquecido { get; set; }

    public string? Matriculas { get; set; }
}

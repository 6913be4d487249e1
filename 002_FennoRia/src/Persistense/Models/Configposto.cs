/*
 * Holds one setting made of a required Chave, optional Posto and Seccao, and a text Valor that
 * readers must parse themselves.
 */
namespace FennoRia.Persistense.Models;

public partial class Configposto
{
    public int? Id { get; set; }

    public int? Posto { get; set; }

    public string? Seccao { get; set; }

    public string Chave { get; set; } = null!;

    public string? Valor { get; set; }
}

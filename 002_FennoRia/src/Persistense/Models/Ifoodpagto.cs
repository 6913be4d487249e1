/*
 * Holds one Ifoodpagto row with a required string Codigo. Tipopagto and Ehonline are ints
 * defaulting to 0, not bools.
 */
namespace FennoRia.Persistense.Models;

public partial class Ifoodpagto
{
    public string Codigo { get; set; } = null!;

    public string? Descricao { get; set; }

    public int Tipopagto { get; set; }

    public int Ehonline { get; set; }
}

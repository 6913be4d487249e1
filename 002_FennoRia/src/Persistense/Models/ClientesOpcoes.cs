/*
 * Holds one named option as text: Opcao is required and Valor may be null.
 */
namespace FennoRia.Persistense.Models;

public partial class ClientesOpcoes
{
    public int Codigo { get; set; }

    public string Opcao { get; set; } = null!;

    public string? Valor { get; set; }
}

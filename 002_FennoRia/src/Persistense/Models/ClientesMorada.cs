/*
 * Stores one extra address record as plain properties. Its Cliente is an int of the same type as
 * Cliente.Codigo, but nothing here links or checks the two.
 */
namespace FennoRia.Persistense.Models;

public partial class ClientesMorada
{
    public int Codigo { get; set; }

    public int Cliente { get; set; }

    public string? Morada { get; set; }

    public string? Codpostal4 { get; set; }

    public string? Codpostal3 { get; set; }

    public string? Localidade { get; set; }

    public string? Telefone { get; set; }

    public string? Fax { get; set; }

    public string? Telemovel { get; set; }

    public string? NomeContacto { get; set; }

    public int? Tipo { get; set; }
}

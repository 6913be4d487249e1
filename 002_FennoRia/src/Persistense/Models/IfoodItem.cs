/*
 * Holds one IfoodItem row as plain properties. Price, SubItemsPrice, Discount, Addition and
 * TotalPrice are stored independently, so changing Quantity from 1 to 2 leaves TotalPrice as it
 * was.
 */
namespace FennoRia.Persistense.Models;

public partial class IfoodItem
{
    public int CodeId { get; set; }

    public int? Id { get; set; }

    public string Name { get; set; } = null!;

    public int? Quantity { get; set; }

    public decimal? Price { get; set; }

    public decimal? SubItemsPrice { get; set; }

    public decimal? TotalPrice { get; set; }

    public decimal? Discount { get; set; }

    public decimal? Addition { get; set; }

    public string? ExternalCode { get; set; }

    public string? OrderId { get; set; }

    public int? IdMaster { get; set; }

    public string? Obs { get; set; }
}

namespace CylaZa.Domain.Entities;

/// <summary>
/// The promotions a POS sends with a sale.
/// </summary>
public class PromotionConfigList
{
    public List<PromotionConfig> Items { get; } = new();
}

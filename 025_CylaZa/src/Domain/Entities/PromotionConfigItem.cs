/*
 * One entry of a promotion's item list: ParentType 0 matches ItemId, while 1 and 2 match ParentId
 * to the family or sub-family.
 */
namespace CylaZa.Domain.Entities;

public class PromotionConfigItem
{
    public string ItemId { get; set; } = string.Empty;
    public int ParentType { get; set; } = 0;
    public string ParentId { get; set; } = string.Empty;
    public double ValueX { get; set; } = 0;
    public string OfferItemId { get; set; } = string.Empty; 
}

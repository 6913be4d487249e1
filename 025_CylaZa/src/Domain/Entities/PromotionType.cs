/*
 * Code and description pair, shaped like the Promotion attribute's two fields.
 */
namespace CylaZa.Domain.Entities;

public class PromotionType
{
    public int Code { get; set; }
    public string? Description { get; set; } 
}

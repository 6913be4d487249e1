/*
 * Wrapper around an optional array of promotion types, serialized as one object.
 */
namespace CylaZa.Domain.Entities;

public class PromotionTypes
{
    public PromotionType[]? Items { get; set; }
}

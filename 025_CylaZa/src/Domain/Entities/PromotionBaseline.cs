/*
 * Holds four numeric thresholds, quantities and values labelled X and Y.
 */
namespace CylaZa.Domain.Entities;

public class PromotionBaseline
{
    public double QtyX { get; set; }
    public double QtyY { get; set; }
    public double ValueX { get; set; }
    public double ValueY { get; set; }
}

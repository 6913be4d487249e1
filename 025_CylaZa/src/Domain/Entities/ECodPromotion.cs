namespace CylaZa.Domain.Entities;

/// <summary>
/// Promotion codes the POS sends for the adapters that do not declare a literal code.
/// </summary>
public enum ECodPromotion
{
    MoreExpensiveOnPurchase = 6,
    GetXDiscountValueEveryYValueSpent = 7,
    EachQtyItemsPurchasedDiscountValue = 12,
    EachQtyItemsPurchasedFixedPrice = 13,
    EachQtyItemsPurchasedDiscountPercEachItem = 14,
    EachQtyItemsPurchasedFixedPriceEachItem = 15,
    FlyerFixedPrice = 24,
}

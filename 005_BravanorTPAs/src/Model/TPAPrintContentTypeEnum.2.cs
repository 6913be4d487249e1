/*
 * Marks whether printed content is generic, for the customer, or for the merchant.
 */
namespace Bravanor.TPAs.Model;

public enum TPAPrintContentTypeEnum
{
    CT_GENERIC = 0,
    CT_CUSTOMER = 1,
    CT_MERCHANT = 2
}

namespace Bravanor.TPAs.Model
{
    public enum TPAPrintContentTypeEnum
    {
        /// <summary>
        /// Return Generic TPA Content (Merchant + Customer)
        /// </summary>
        CT_GENERIC,
        /// <summary>
        /// Return Customer TPA Content
        /// </summary>
        CT_CUSTOMER,
        /// <summary>
        /// Return Merchant TPA Content
        /// </summary>
        CT_MERCHANT
    }
}

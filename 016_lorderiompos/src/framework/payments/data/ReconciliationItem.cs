/*
 * One total line of a reconciliation result: its TotalType, short, normal and long descriptions,
 * currency, count and cumulative amount, deferred days and payment modality, with optional
 * agreement, product and a separate totalType string. Required members must be present in the
 * JSON, or deserialization throws.
 */
using System;
using System.Runtime.Serialization;

namespace lorderio.mpos.framework.payments.data
{
    [DataContract]
    public class ReconciliationItem
    {
        [DataMember(IsRequired = true)]
        public TotalType type { get; set; }

        [DataMember(IsRequired = true)]
        public String descriptionShort { get; set; }

        [DataMember(IsRequired = true)]
        public String description { get; set; }

        [DataMember(IsRequired = false)]
        public String descriptionLong { get; set; }

        [DataMember(IsRequired = false)]
        public String currency { get; set; }

        /// <summary>
        /// The count is held as a Double, so JSON numbers with a fraction are accepted as well.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Double totalNumber { get; set; }

        [DataMember(IsRequired = true)]
        public Double cumulativeAmount { get; set; }

        [DataMember(IsRequired = true)]
        public String numberDeferredDays { get; set; }

        [DataMember(IsRequired = true)]
        public String paymentModality { get; set; }

        [DataMember(IsRequired = false)]
        public String agreementType { get; set; }

        [DataMember(IsRequired = false)]
        public String financialProduct { get; set; }

        [DataMember(IsRequired = false)]
        public String totalType { get; set; }
    }
}

// Stand-in for the outside "ifmb" library (not served by any registry): computes a Portuguese
// Multibanco payment reference with the public mod-97 check-digit rule.
using System;
using System.Globalization;
using System.Numerics;

namespace ifmb
{
    public static class Ifmb
    {
        /// <summary>
        /// Returns "entity;reference;amount": the 5-digit entity, the 9-digit reference (3-digit sub-entity,
        /// the last 4 digits of the id and 2 check digits) and the amount as given ("12,50").
        /// </summary>
        public static string GetPaymentRef(string entity, string subEntity, int id, string value)
        {
            decimal amount = decimal.Parse(value.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture);
            if (entity.Length != 5 || subEntity.Length != 3 || amount < 1 || amount >= 1000000)
                throw new ArgumentException("Invalid entity, sub-entity or amount");

            string order = (id % 10000).ToString("0000");
            string digits = entity + subEntity + order + ((long)Math.Round(amount * 100)).ToString("00000000");
            int check = 98 - (int)(BigInteger.Parse(digits + "00") % 97);

            return $"{entity};{subEntity}{order}{check:00};{amount.ToString("0.00", CultureInfo.InvariantCulture).Replace(".", ",")}";
        }
    }
}

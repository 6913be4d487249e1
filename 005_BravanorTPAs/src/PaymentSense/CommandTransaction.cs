/*
 * Transaction bodies posted to a terminal. CustomTransaction adds an integer amount and a currency
 * fixed to "EUR" to the type string kept by the Transaction base. SaleTransaction fixes the type
 * to "SALE" and adds zero cashback with the cardholder present.
 */
using System;

namespace Bravanor.TPAs.PaymentSense
{
    public class CustomTransaction : Transaction
    {
        /// <summary>
        /// In minor units: the callers pass cent values, so 1250 stands for 12.50.
        /// </summary>
        public Int32 Amount { get; private set; }
        public String Currency { get; private set; }

        public CustomTransaction(string type, int amount) : base(type)
        {
            this.Amount = amount;
            // The currency is fixed in code; the terminal's own currency is not consulted.
            this.Currency = "EUR";
        }
    }
    public class SaleTransaction : CustomTransaction
    {
        /// <summary>
        /// Always 0 and false after construction; the setters are private and this constructor is
        /// their only caller.
        /// </summary>
        public Int32 AmountCashback { get; private set; }
        public Boolean CardholderNotPresent { get; private set; }

        public SaleTransaction(int amount) : base("SALE", amount)
        {
            this.AmountCashback = 0;
            this.CardholderNotPresent = false;
        }
    }
}

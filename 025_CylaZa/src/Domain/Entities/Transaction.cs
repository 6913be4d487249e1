/*
 * Incoming sale, deserialized from camelCase JSON: its location, line items, tax mode and global
 * discount.
 */
using System.Collections.Generic;

namespace CylaZa.Domain.Entities;

public class Transaction
{
   public string Location { get; set; } = string.Empty;
   public List<TransactionItem> Items { get; set; } = new List<TransactionItem>();
   public bool TaxIncluded { get; set; } 
   public double GlobalDiscount { get; set; } 
}

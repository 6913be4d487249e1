/*
 * One sale line with prices, quantity, value, discount and grouping ids. Non-progressive filters
 * skip lines flagged AlreadyCalc.
 */
namespace CylaZa.Domain.Entities;

public class TransactionItem
{   
   /// <summary>
   /// Returns a new item that copies every property, so edits to the copy leave the original line
   /// untouched.
   /// </summary>
   public TransactionItem Clone()
   {
      var item = new TransactionItem               
      {
         Value = Value,
         Discount = Discount,
         Price = Price,
         PriceNet = PriceNet,
         Qty = Qty,
         Code = Code,
         FamilyId = FamilyId,
         SubFamilyId = SubFamilyId,
         AlreadyCalc = AlreadyCalc
      };
      return item;
   }    
   public bool AlreadyCalc { get; set; } = false;
   public string? FamilyId { get; set; }       
   public string? SubFamilyId { get; set; }       
   public string? Code { get; set; }
   public double Price { get; set; }
   public double PriceNet { get; set; }
   public double Qty { get; set; }
   public double Value { get; set; }
   public double Discount { get; set; }
}

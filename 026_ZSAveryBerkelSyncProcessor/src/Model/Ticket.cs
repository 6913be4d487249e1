/*
 * Holds one item line's fields; ProcessFile reuses one instance per ticket, overwriting the item
 * fields and raising Operation after each insert.
 */
namespace ZSAveryBerkelSync.Processor.Model
{
  public class Ticket
  {
    public Ticket()
    {
      TicketNumber = "";

      Operation = 0;
      Terminal = 0;
      // Vendor stays 1 until a "61" line sets it.
      Vendor = 1;

    }
    public string TicketNumber { get; set; }
    public int Operation { get; set; }
    public int Terminal { get; set; }
    public int Vendor { get; set; }
    public int Plu { get; set; }
    public double Qtd { get; set; }
    public double Price { get; set; }
    public int IsWeight { get; set; }
    public int TypeArticle { get; set; }
    /// <summary>
    /// These strings, not Qtd and Price, are what InsertRegister stores.
    /// </summary>
    public string QuantityReplaced { get; set; }
    public string PriceConverted { get; set; }
    public DateTime DataHora { get; set; }
  }
}

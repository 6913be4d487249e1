/*
 * Carries one parsed sale line; TicketService reuses one instance for every detail line under a
 * header and overwrites its fields per line.
 */
namespace ZSZenithSync.Processor.Model;

public class Ticket
{
    public string TicketNumber { get; set; }
    public int Operation { get; set; }
    public int Terminal { get; set; }
    public int Vendor { get; set; }
    public int Plu { get; set; }
    public Double Qtd { get; set; }
    public Double Price { get; set; }
    public int IsWeight { get; set; }
    public int TypeArticle { get; set; }
    /// <summary>
    /// Quantity and price go to the database as these dot-decimal strings, not as the doubles.
    /// </summary>
    public string QuantityReplaced { get; set; }
    public string PriceConverted { get; set; }
    public DateTime DataHora { get; set; }

    public Ticket()
    {
        this.TicketNumber = "";
        this.Operation = 0;
        this.Terminal = 0;
        // Vendor is replaced from the header right after construction, and Operation counts
        // inserted lines from 0.
        this.Vendor = 1;
    }
}

/*
 * Writes sale rows: DeleteTicket clears a ticket's rows before InsertRegister adds them again.
 */
using ZSZenithSync.Processor.Model;
using ZSZenithSync.Processor.Services;

namespace ZSZenithSync.Processor.Repository;

public interface IZenithRegistersRepository
{
    bool InsertRegister(Ticket ticket);
    bool DeleteTicket(string ticketNumber);
}

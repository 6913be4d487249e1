/*
 * Asks the user interface to refresh, optionally forcing it.
 */
namespace FennoRia.UserInterface;

public interface INotifyUserService
{
    void Refresh(bool force);
}

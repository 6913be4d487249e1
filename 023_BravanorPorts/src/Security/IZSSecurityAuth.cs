/*
 * Contract that checks a user and password pair and returns nothing.
 */
namespace Bravanor.Ports.Security;

public interface IZSSecurityAuth
{
    void Check(string user, string password);
}

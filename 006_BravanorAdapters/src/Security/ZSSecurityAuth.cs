using Bravanor.Commons;
using Bravanor.Ports.Security;
using Microsoft.Extensions.Configuration;

namespace Bravanor.Adapters.Security;

/// <summary>
/// Checks the user/password headers of the configuration routes against AppSettings:Security:User and :Password.
/// </summary>
public class ZSSecurityAuth(IConfiguration configuration) : IZSSecurityAuth
{
    public void Check(string user, string password)
    {
        if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            throw new EZSInvalidUserPasswordException("user and password headers are required");
        string? expectedUser = configuration["AppSettings:Security:User"];
        string? expectedPassword = configuration["AppSettings:Security:Password"];
        if (string.IsNullOrEmpty(expectedUser) || user != expectedUser || password != expectedPassword)
            throw new EZSInvalidUserPasswordException("Invalid user or password.");
    }
}

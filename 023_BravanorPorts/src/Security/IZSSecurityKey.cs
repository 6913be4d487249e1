/*
 * Contract that supplies a secret and a vector, each as a string.
 */
namespace Bravanor.Ports.Security;

public interface IZSSecurityKey
{
    string GetSecret();
    string GetVector();
}

/*
 * Holds the authorization code, reference number and timestamp of a Verifone payment.
 */
namespace Bravanor.TPAs.Verifone;

public class VerifoneContentResponse
{
    public string? Timestamp { get; set; }
    public string? ReferenceNumber { get; set; }
    public string? AuthCode { get; set; }
}

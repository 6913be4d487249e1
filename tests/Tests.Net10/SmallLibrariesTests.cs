/*
 * Checks three small libraries directly. The certificate tests make a self-signed RSA certificate
 * in memory and export it as a password-protected PFX to a uniquely named temp file. They then
 * read its serial, look it up in the current user's personal store and install it. The
 * random-bytes tests check lengths, that two draws differ and that sizes below one throw. The
 * payment-reference test splits the semicolon-separated result and checks its mod-97 digits.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Tests.Net10;

public class CertUtilsTests
{
    [Fact]
    public void InstallsAPfxAndFindsItBySerial()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=CertUtilsTest", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Valid from a day back to a day ahead, so the certificate is within its validity period
        // when the test runs.
        using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        string pfx = Path.Combine(Path.GetTempPath(), $"certutils-{Guid.NewGuid():N}.pfx");
        File.WriteAllBytes(pfx, made.Export(X509ContentType.Pfx, "secret"));
        var cert = new CertUtils.Cert();
        try
        {
            Assert.Equal(made.SerialNumber, cert.GetCertificateSerial(pfx, "secret"));
            // The certificate has just been made, so the first lookup must fail and the later true
            // can only come from InstallCertificate.
            Assert.False(cert.FindCertificate(made.SerialNumber));
            Assert.True(cert.InstallCertificate(pfx, "secret"));
            Assert.True(cert.FindCertificate(made.SerialNumber));
        }
        finally
        {
            // Cleanup runs even after a failed assertion, taking the installed copy out of the
            // personal store and deleting the PFX.
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(made);
            File.Delete(pfx);
        }
    }

    [Fact]
    public void AWrongPasswordOrMissingFileGivesEmptySerialAndFalse()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=CertUtilsTest", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        string pfx = Path.Combine(Path.GetTempPath(), $"certutils-{Guid.NewGuid():N}.pfx");
        File.WriteAllBytes(pfx, made.Export(X509ContentType.Pfx, "secret"));
        var cert = new CertUtils.Cert();

        Assert.Equal("", cert.GetCertificateSerial(pfx, "wrong"));
        Assert.False(cert.InstallCertificate(pfx, "wrong"));
        // A path that does not exist is refused with false, not with an exception.
        Assert.False(cert.InstallCertificate(pfx + ".missing", "secret"));
        File.Delete(pfx);
    }
}

public class SavageTests
{
    [Fact]
    public void GeneratesTheAskedNumberOfRandomBytes()
    {
        byte[] first = Savage.RandomBytesGenerator.Generate(32);
        Assert.Equal(32, first.Length);
        Assert.NotEqual(first, Savage.RandomBytesGenerator.Generate(32));
        Assert.Equal(32, Convert.FromBase64String(Savage.RandomBytesGenerator.GenerateAsBase64(32)).Length);
    }

    [Fact]
    public void RefusesSizesBelowOne()
    {
        Assert.Throws<ArgumentException>(() => Savage.RandomBytesGenerator.Generate(0));
        Assert.Throws<ArgumentException>(() => Savage.RandomBytesGenerator.GenerateAsBase64(-1));
    }
}

public class SybeNexTests
{
    [Fact]
    public void ComputesAMultibancoReferenceWithMod97CheckDigits()
    {
        string result = new SybeNex.SybeNex().GetPaymentReference("11604", "999", 123456, 12.5);
        string[] parts = result.Split(';');

        Assert.Equal("11604", parts[0]);
        // The reference starts with the prefix and the last four digits of 123456; from position 7
        // on come the check digits.
        Assert.StartsWith("9993456", parts[1]);
        Assert.Equal("12,50", parts[2]);
        // entity + reference + amount in cents (8 digits) is 0 modulo 97 plus 1, as the mod-97 rule makes it.
        var full = System.Numerics.BigInteger.Parse("11604" + "9993456" + "00001250" + parts[1].Substring(7));
        // 12.5 becomes 1250 cents, padded to eight digits as 00001250, before the check digits are
        // appended.
        Assert.Equal(1, (int)(full % 97));
    }
}

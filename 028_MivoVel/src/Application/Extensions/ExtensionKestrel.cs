/*
 * Configures Kestrel to listen on every interface on two ports. Port 5000 serves plain HTTP. Port
 * 5001 uses HTTPS only when GetSslCertificate returns a certificate; otherwise it also listens
 * without TLS.
 */
using Microsoft.AspNetCore.Server.Kestrel.Core;
using System.Security.Cryptography.X509Certificates;

namespace MivoVel.Application.Extensions
{

    public static class ExtensionKestrel
    {
        static X509Certificate2 GetSslCertificate()
        {
            return null!;
        }

        public static void ConfigureKestrel(this WebApplicationBuilder builder)
        {
            builder.WebHost.UseKestrel(options =>
            {
                // Lets code read or write request and response streams synchronously without
                // Kestrel throwing.
                options.AllowSynchronousIO = true;

                // Disable the minimum data rate for responses
                options.Limits.MinResponseDataRate = null;

                // Plain HTTP on all IPv4 and IPv6 addresses.
                options.ListenAnyIP(5000);

                options.ListenAnyIP(5001, listenOptions =>
                {
                    var ssl = GetSslCertificate();

                    // When the certificate is null, UseHttps is skipped and this port serves
                    // unencrypted traffic.
                    if (ssl != null)
                        listenOptions.UseHttps(ssl);
                });


            });
        }
    }
}

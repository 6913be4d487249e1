/*
 * Runs two client libraries against one local tax-free service on a free loopback port. The
 * fixture starts the server and publishes its base URL in two environment variables, and the xUnit
 * collection lets both test classes share that one instance. TravelTests passes the base URL to
 * Travel.TaxFree explicitly and negotiates authentication before each check call. ZSTaxFreeTests
 * passes no URL and relies on those variables to reach the same server.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Travel;
using TaxFreeService;
using Xunit;

namespace Tests.Net48.TaxFree
{
    public sealed class TaxFreeServiceFixture : IDisposable
    {
        public TaxFreeServer Server { get; }

        public TaxFreeServiceFixture()
        {
            // Binding port 0 lets the OS pick an unused port; the listener is stopped at once so
            // the server can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The tests here authenticate directly only with the "key"/"secret" pair; the
            // wrong-secret tests depend on "wrong" not matching it.
            Server = new TaxFreeServer(port, new Dictionary<string, string>
            {
                ["key"] = "secret",
                ["DEMO_API_KEY_PLACEHOLDER"] = "DEMO_API_SECRET_PLACEHOLDER",
            });
            // Both variables are set before any test runs, because ZSTaxFree reads its endpoint
            // from the process environment rather than from an argument.
            Environment.SetEnvironmentVariable("ZSTAXFREE_DEMO_URL", Server.BaseUrl);
            Environment.SetEnvironmentVariable("ZSTAXFREE_URL", Server.BaseUrl);
        }

        /// <summary>
        /// xUnit disposes a collection fixture once, after every test in both classes has finished.
        /// </summary>
        public void Dispose() => Server.Dispose();
    }

    // One service for both classes: the libraries find it through process-wide variables.
    [CollectionDefinition("TaxFreeService")]
    public class TaxFreeServiceCollection : ICollectionFixture<TaxFreeServiceFixture> { }

    [Collection("TaxFreeService")]
    public class TravelTests
    {
        private readonly string baseUrl;

        public TravelTests(TaxFreeServiceFixture fixture) { baseUrl = fixture.Server.BaseUrl; }

        private static CheckLines[] Lines() => new[]
        {
            new CheckLines { category = "C", name = "Casaco", quantity = 1, serial = "S1", tax_percent = 23, total = 123 },
        };

        private static CheckRequest Sale() => new CheckRequest
        {
            invoice_number = "FT 1/1", tourist_name = "João Turista", tourist_passport = "P123", tourist_country = "BR",
            tourist_passport_country = "BR", tourist_city = "Rio", tourist_street = "Rua 1", check_lines = Lines(),
        };

        /// <summary>
        /// These asserts make sure a later failure comes from the call under test and not from
        /// authentication.
        /// </summary>
        private Travel.TaxFree Authorized()
        {
            var client = new Travel.TaxFree(baseUrl, "key", "secret");
            Assert.True(client.authNegotiation());
            Assert.Empty(client.exceptions);
            return client;
        }

        [Fact]
        public void CreatesACheckAndFetchesItsTicket()
        {
            var client = Authorized();
            CheckResponse check = client.createCheck(Sale());

            byte[] ticket = client.fetchCheckResource(check.url_check_ticket);
            string text = Encoding.UTF8.GetString(ticket);
            Assert.Contains("invoice FT 1/1", text);
            Assert.Contains("João Turista", text);
            // Commas become dots so the check holds under any culture's decimal separator; a total
            // of 123 at 23% VAT gives 123 / 1.23 = 100 net, so the VAT is 23.00.
            Assert.Contains("Total 123.00 VAT 23.00", text.Replace(',', '.'));
        }

        [Fact]
        public void CreatesACheckFromArgumentsAndRecoversItByCode()
        {
            var client = Authorized();
            CheckResponse check = client.createCheck("FT 1/2", "FR", "", "1990-01-01", "Ann", "Paris", "FR", "a@b.fr", "P9", "", "Rue 2", "", Lines());

            // Recovery by the EAN-128 code must give back the same A4 resource URL as the original
            // check.
            CheckResponse recovered = client.recoverCheck(check.code_ean128);
            Assert.Equal(check.url_check_a4, recovered.url_check_a4);
            Assert.Contains("Rue 2, Paris", Encoding.UTF8.GetString(client.fetchCheckResource(recovered.url_check_a4)));
            // An unknown code returns null instead of throwing, and it records exactly one
            // exception; this also proves the earlier calls recorded none.
            Assert.Null(client.recoverCheck("0"));
            Assert.Single(client.exceptions);
        }

        [Fact]
        public void CreatesAnAdvanceCheckAndItsCardHolder()
        {
            var client = Authorized();
            CheckResponseIncomplete advance = client.createCheckAdvance(Sale());

            string url = client.createAdvanceCardHolder(advance.code_ean128, "João Turista", "BR", "P123", false);
            // The card-holder URL is the base URL plus "/card-holder/" and the advance check's
            // EAN-128 code.
            Assert.Equal($"{baseUrl}/card-holder/{advance.code_ean128}", url);
        }

        [Fact]
        public void AWrongSecretIsRefusedAndRecorded()
        {
            var client = new Travel.TaxFree(baseUrl, "key", "wrong");
            Assert.False(client.authNegotiation());
            // A refused negotiation is stored as a WebException whose response carries HTTP 401.
            var error = Assert.IsType<WebException>(Assert.Single(client.exceptions));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
            // Without authorization, createCheck returns null instead of throwing.
            Assert.Null(client.createCheck(Sale()));
        }
    }

    [Collection("TaxFreeService")]
    public class ZSTaxFreeTests
    {
        /// <summary>
        /// The fixture parameter is unused, but taking it makes the server and the environment
        /// variables exist before these tests run.
        /// </summary>
        public ZSTaxFreeTests(TaxFreeServiceFixture fixture) { }

        private static ZSTaxFree.Documento Document(params ZSTaxFree.Linha[] lines) => new ZSTaxFree.Documento
        {
            numero_doc = "FR 7/1", nome = "Ann", passaporte = "P9", pais = "FR", cidade = "Paris", morada = "Rue 2", linhas = lines,
        };

        private static ZSTaxFree.Linha Line() =>
            new ZSTaxFree.Linha { categoria = "C", descricao = "Mala", quantidade = 2, tax_percent = 23, total = 246 };

        [Theory]
        [InlineData(ZSTaxFree.TipoDoc.TK, "TAX FREE\r\n")]
        [InlineData(ZSTaxFree.TipoDoc.A4, "TAX FREE FORM (A4)")]
        public void SendsASaleAndReturnsTheDocument(ZSTaxFree.TipoDoc kind, string heading)
        {
            new ZSTaxFree.ZSTaxFree().SendTaxFreeSale(true, "", "", Document(Line()), kind, out int code, out string message, out byte[] document);

            Assert.Equal(0, code);
            Assert.Equal("", message);
            // Platform newlines are normalised to CRLF, so the TK heading check works on any OS.
            string text = Encoding.UTF8.GetString(document).Replace(Environment.NewLine, "\r\n");
            Assert.StartsWith(heading, text);
            // The line's quantity of 2 is printed as "2 x" before the description.
            Assert.Contains("2 x Mala", text);
        }

        [Fact]
        public void AFailedAuthorisationOrCreationGivesItsErrorCode()
        {
            var taxFree = new ZSTaxFree.ZSTaxFree();
            // Error code 1 marks a failed authorization, and no document is returned.
            taxFree.SendTaxFreeSale(false, "key", "wrong", Document(Line()), ZSTaxFree.TipoDoc.TK, out int code, out string message, out byte[] document);
            Assert.Equal(1, code);
            Assert.Contains("401", message);
            Assert.Null(document);

            // A document with no lines passes authorization but fails creation, giving code 2 with
            // the server's 400 in the message.
            taxFree.SendTaxFreeSale(false, "key", "secret", Document(), ZSTaxFree.TipoDoc.TK, out code, out message, out document);
            Assert.Equal(2, code);
            Assert.Contains("400", message);
        }
    }
}

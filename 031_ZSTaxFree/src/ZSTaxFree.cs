/*
 * Exposes to COM a single call that submits a tax-free sale and returns the printable document.
 * SendTaxFreeSale chooses the endpoint and credentials from the demo flag, then maps Documento and
 * its Linha items onto the service request types. It then authenticates, creates the check and
 * downloads the chosen document, running each step only if the one before succeeded. The first
 * failure sets errorCode, and the collected exception messages come back in errorMessage.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Travel;

namespace ZSTaxFree
{
    [Guid("6462498F-C67D-4AAF-BB02-0BD0569C88B3")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    internal interface IZSTaxFree
    {
        void SendTaxFreeSale(
            bool demo
            , string user
            , string password
            , Documento doc
            , TipoDoc tipoDoc
            , out int errorCode
            , out String errorMessage
            , out Byte[] documento);
    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5CBE02E6-A043-4939-83DE-302520AE8101")]
    [ComVisible(true)]
    public class ZSTaxFree : IZSTaxFree
    {
        /*
         * ErrorCode
         * 0 - Success
         * 1 - AuthNegotiation
         * 2 - CreateCheck
         * 3 - FetchCheckResource
         */
        public void SendTaxFreeSale(
            bool demo
            , string user
            , string password
            , Documento doc
            , TipoDoc tipoDoc
            , out int errorCode
            , out String errorMessage
            , out Byte[] documento)
        {
            // The out parameters are set first so that every exit path returns defined values;
            // success leaves code 0 and an empty message.
            errorCode = 0;
            errorMessage = String.Empty;
            documento = null;

            TaxFree taxfree;

            // Demo mode ignores user and password and always uses the demo endpoint and
            // credentials. The environment variables ZSTAXFREE_DEMO_URL / ZSTAXFREE_URL point the
            // endpoints elsewhere.
            if (demo)
            {
                taxfree = new TaxFree(Environment.GetEnvironmentVariable("ZSTAXFREE_DEMO_URL") ?? "https://demo-ws-pt.traveltaxfree.com"
                        , "DEMO_API_KEY_PLACEHOLDER"
                        , "DEMO_API_SECRET_PLACEHOLDER");
            }
            else
            {
                // Outside demo mode, the caller's user and password go straight to TaxFree, and
                // the built-in address is used when ZSTAXFREE_URL is unset.
                taxfree = new TaxFree(Environment.GetEnvironmentVariable("ZSTAXFREE_URL") ?? "https://pt.traveltaxfree.com"
                        , user
                        , password);
            }

            List<CheckLines> checkLines = new List<CheckLines>();
            // doc.linhas must not be null, because the loop would throw before any request is
            // made; an empty array produces a check with no lines.
            foreach (Linha l in doc.linhas)
            {
                CheckLines cl = new CheckLines();
                cl.category = l.categoria;
                cl.name = l.descricao;
                cl.quantity = l.quantidade;
                cl.serial = l.serial;
                cl.tax_percent = l.tax_percent;
                cl.total = l.total;
                checkLines.Add(cl);
            }

            CheckRequest checkRequest = new CheckRequest();
            checkRequest.invoice_number = doc.numero_doc;
            checkRequest.tourist_city = doc.cidade;
            checkRequest.tourist_email = doc.email;
            checkRequest.tourist_country = doc.pais;
            checkRequest.tourist_passport = doc.passaporte;
            checkRequest.tourist_passport_country = doc.pais_passaporte;
            checkRequest.tourist_phone = doc.telefone;
            checkRequest.tourist_street = doc.morada;
            checkRequest.tourist_name = doc.nome;
            checkRequest.tourist_nif = doc.nif;
            checkRequest.tourist_birthdate = doc.data_nascimento;
            checkRequest.hash = doc.hash;
            checkRequest.check_lines = checkLines.ToArray();

            // createCheck is called only after authNegotiation returns true; otherwise execution
            // falls through to the message collection below.
            if (taxfree.authNegotiation())
            {                
                CheckResponse checkResponse = taxfree.createCheck(checkRequest);
                if (checkResponse != null)
                {
                    // TK downloads from url_check_ticket; A4 and any other value use url_check_a4.
                    switch (tipoDoc)
                    { 
                        case TipoDoc.TK:
                            documento = taxfree.fetchCheckResource(checkResponse.url_check_ticket);
                            break;
                        default:
                            documento = taxfree.fetchCheckResource(checkResponse.url_check_a4);
                            break;
                    }
                    if (documento == null)
                    {
                        errorCode = 3;
                    }
                    else
                    {
                        // Returning here skips the message collection, so a success always reports
                        // an empty errorMessage.
                        return;
                    }
                }
                else
                {
                    errorCode = 2;
                }
            }
            else
            {
                errorCode = 1;
            }

            // Joins the Message of each entry with a newline between them, so two exceptions give
            // "A", NewLine, "B"; if there are none, the message stays empty even though errorCode
            // is nonzero.
            foreach (Exception e in taxfree.exceptions)
            {
                if (!errorMessage.Equals(String.Empty))
                {
                    errorMessage += Environment.NewLine;
                }
                errorMessage += e.Message;
            }
        }
    }

    [ComVisible(true)]
    public enum TipoDoc
    {
        /// <summary>
        /// TK is the first member, so it is the enum's default value 0.
        /// </summary>
        TK, A4
    }
}

/*
 * Obtains an OAuth access token with the client-credentials grant and caches it for callers.
 * OathToken posts the configured client id and secret as form fields to the authentication path
 * under the base URL, which comes from IFOOD_BASE_URL or a built-in default. Refresh replaces the
 * cached result with a fresh call. GetToken returns the cached access token, fetching one first
 * when nothing is cached. Both take the same lock, so a fetch and a read never interleave.
 */
using System;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using FennoRia.Domain.Entities;
using FennoRia.Infrastructure;

namespace FennoRia.Application.Service;

public class IfoodAuthService : IIfoodAuthService
{
    private readonly ILogger _logger;
    private readonly IZSConfiguration _config;

    private Utils.GenericResult<Token> TokenObject { get; set; }
    /// <summary>
    /// Guards TokenObject; a thread calling GetToken while another thread refreshes waits for that
    /// fetch to finish.
    /// </summary>
    private object _lock = new();
    
    public IfoodAuthService(ILogger logger, IZSConfiguration configuration)
    {
        _logger = logger;
        _config = configuration;
        // The token is fetched at construction. GetToken fetches again while TokenObject or its
        // Result is null, so a successful result is kept until Refresh runs.
        Refresh();
    }

    private Utils.GenericResult<Token> OathToken()
    {
        var returnModel = new Utils.GenericResult<Token>();
        
        try
        {
            var url = (Environment.GetEnvironmentVariable("IFOOD_BASE_URL") ?? "https://merchant-api.ifood.com.br/") + "authentication/v1.0/oauth/token";

            var httpClient = new RestClient(url)
            {
                Timeout = -1
            };

            RestRequest httpRequest = new RestRequest(Method.POST);
            httpRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            httpRequest.AddParameter("grantType", "client_credentials");
            httpRequest.AddParameter("clientId", _config.FennoRiaApp.ClientId);
            httpRequest.AddParameter("clientSecret", _config.FennoRiaApp.ClientSecret);
            
            var response = httpClient.Execute(httpRequest);

            // Only a 200 fills Result. On any other status the body is read as error_return and
            // its message is logged. Any exception, including a failed parse of that body, ends in
            // the critical log, so the returned object carries no Result.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                returnModel.Result = JsonConvert.DeserializeObject<Token>(response.Content)!;
                returnModel.Success = true;
                
                _logger.LogInformation("Token atualizado.");
            }
            else
            {
                var retorno = JsonConvert.DeserializeObject<error_return>(response.Content);
                _logger.LogWarning("Token não atualizado. Erro: {error}", retorno!.error.message);
                Console.WriteLine(retorno.error.message);
            }

        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Token não atualizado");
        }
        
        return returnModel;
    }


    public void Refresh()
    {
        lock (_lock)
        {
            TokenObject = OathToken();
        }
        
    }
    
    public string GetToken()
    {

        lock (_lock)
        {
            if (TokenObject == null || TokenObject.Result == null)
                TokenObject = OathToken();
        
            return TokenObject.Result.accessToken;
        }
    }
}

/*
 * Wraps the merchant, interruption, event and order endpoints of the HTTP API at the base URL from
 * IFOOD_BASE_URL or a built-in default. Each public method follows one pattern: build the URL,
 * attach the bearer token from IIfoodAuthService.GetToken, execute synchronously with RestSharp,
 * then map the status code into a GenericResult or GenericSimpleResult, copying the raw body into
 * Json on some successes. Which statuses count as success differs per endpoint, so check each
 * method before reusing its mapping. The only shared state is the per-thread _repeating flag,
 * which limits the token-refresh retry to one per call.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using FennoRia.Domain.Entities;

namespace FennoRia.Application.Service;

/// <summary>
/// Every call builds a new RestClient for its URL and sends the current token. On a 401 it calls
/// Refresh and calls itself once more with the same arguments; a second 401, like other failures,
/// is logged as critical and returns Success false.
/// </summary>
public class IfoodService : IIfoodService
{
    private readonly ILogger _logger;
    private readonly IIfoodAuthService _auth;
    /// <summary>
    /// Read once per instance when it is constructed, so a later change to IFOOD_BASE_URL only
    /// affects instances created afterwards.
    /// </summary>
    private string _urlBase = Environment.GetEnvironmentVariable("IFOOD_BASE_URL") ?? "https://merchant-api.ifood.com.br/";
    
    public IfoodService(ILogger logger, IIfoodAuthService auth)
    {
        _logger = logger;
        _auth = auth;
    }

    // Set on this thread while a call is repeated after a refresh of the token.
    [ThreadStatic] private static bool _repeating;

    /// <summary>
    /// Runs call with _repeating set, so a 401 inside it skips the refresh branch and falls through
    /// to the failure path instead of looping. Because the flag is static and per thread, it covers
    /// any IfoodService instance on that thread. The finally clears it even when call throws, so
    /// later calls on the same thread can retry again.
    /// </summary>
    private static T Repeat<T>(Func<T> call)
    {
        _repeating = true;
        try
        {
            return call();
        }
        finally
        {
            _repeating = false;
        }
    }


    /// <summary>
    /// Fetches the status list for one merchant id and keeps only the last entry; for example, a
    /// body with three statuses yields the third.
    /// </summary>
    public Utils.GenericResult<MerchantStatus> MerchantState(string merchant)
    {
        // A fresh result object starts each call, and Success is set true only on the success
        // paths below, so every unhandled status returns it untouched.
        Utils.GenericResult<MerchantStatus> returnModel = new();
        
        // For merchant "m1" the URL becomes <base>merchant/v1.0/merchants/m1/status.
        var url = string.Format("{0}{1}/{2}/status", _urlBase, "merchant/v1.0/merchants", merchant);
        var httpClient = new RestClient(url);
        
        var httpRequest = new RestRequest(Method.GET);
        
        // The token is read when the header is built, so a Refresh by another thread after this
        // point is not seen until the next call.
        httpRequest.AddHeader("Authorization", string.Format($"bearer {_auth.GetToken()}"));
        var response = httpClient.Execute(httpRequest);
        
        // The status is traced even on failure, giving one trace line per attempt and two when a
        // retry happens.
        _logger.LogTrace("merchant:State - {merchant} => Http {code}", merchant, response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
            var resultList = JsonConvert.DeserializeObject<List<MerchantStatus>>(response.Content);
            // An empty list still counts as success: Success is true but Result stays unset, so
            // callers must check Result as well as Success.
            if (resultList!.Count > 0)
            {
                // LastOrDefault cannot fall back to the default here, because the count check has
                // already ruled out an empty list.
                returnModel.Result = resultList.LastOrDefault()!;
            }
            else
            {
                _logger.LogInformation("Loja {0} sem status disponivel", merchant);
            }
            returnModel.Success = true;
        }
        else
        {
            // The refresh happens before Repeat so that the repeated call's GetToken reads the new
            // token. The recursion re-runs the whole method, including building the request and
            // the trace log.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => MerchantState(merchant));
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }

    /// <summary>
    /// Lists the merchants the token can access; on a 200 the raw body is kept in Json alongside
    /// the parsed list.
    /// </summary>
    public Utils.GenericResult<List<merchant>> MerchantList()
    {
        Utils.GenericResult<List<merchant>> returnModel = new();
        
        var url = string.Format("{0}{1}", _urlBase, "merchant/v1.0/merchants");
        var httpClient = new RestClient(url);
        
        var httpRequest = new RestRequest(Method.GET);
        
        httpRequest.AddHeader("Authorization", string.Format($"bearer {_auth.GetToken()}"));
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("merchant:list => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
            // Deserialization errors are not caught anywhere in this class, so a malformed 200
            // body propagates an exception to the caller instead of returning Success false.
            returnModel.Result = JsonConvert.DeserializeObject<List<merchant>>(response.Content)!;
            returnModel.Success = true;
            returnModel.Json = response.Content;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => MerchantList());
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }

    /// <summary>
    /// Fetches one merchant by id. Here a 404 returns Success false with a warning instead of a
    /// critical log. The 401 check comes first, so an expired token is still retried before the 404
    /// branch is reached.
    /// </summary>
    public Utils.GenericResult<merchant> GetMerchant(string merchantId)
    {
        Utils.GenericResult<merchant> returnModel = new();
        
        var url = string.Format("{0}{1}/{2}", _urlBase, "merchant/v1.0/merchants", merchantId);
        var httpClient = new RestClient(url);
        
        var httpRequest = new RestRequest(Method.GET);
        
        httpRequest.AddHeader("Authorization", string.Format($"bearer {_auth.GetToken()}"));
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("merchant:id => Http {code}", response.StatusCode);
        // The trace is written before the 404 check, so a missing merchant leaves both a 404 trace
        // line and a warning.
        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
            returnModel.Result = JsonConvert.DeserializeObject<merchant>(response.Content)!;
            returnModel.Success = true;
            returnModel.Json = response.Content;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => GetMerchant(merchantId));
            }

            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                _logger.LogWarning("Loja {0} não está ativa ou não existe.", merchantId);
                // The early return keeps the 404 out of the critical log below.
                returnModel.Success = false;
                return returnModel;
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }

    /// <summary>
    /// Returns the merchant's interruptions parsed from a 200 body, with the raw JSON kept in Json.
    /// </summary>
    public Utils.GenericResult<List<Interruption>> InterruptionList(string merchant)
    {
        Utils.GenericResult<List<Interruption>> returnModel = new();
        
        var url = string.Format("{0}{1}/{2}/interruptions", _urlBase, "merchant/v1.0/merchants", merchant);
        var httpClient = new RestClient(url);
        
        var httpRequest = new RestRequest(Method.GET);
        
        httpRequest.AddHeader("Authorization", string.Format($"bearer {_auth.GetToken()}"));
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("interruption:list => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
            returnModel.Result = JsonConvert.DeserializeObject<List<Interruption>>(response.Content)!;
            returnModel.Success = true;
            returnModel.Json = response.Content;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => InterruptionList(merchant));
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }
    
    /// <summary>
    /// Posts the interruption as a JSON body. Only 201 Created counts as success, so any other
    /// status, a 200 included, takes the failure path.
    /// </summary>
    public Utils.GenericSimpleResult AddInterruption(string merchant, Interruption interruption)
    {
        Utils.GenericSimpleResult returnModel = new();
        
        var url = string.Format("{0}{1}/{2}/interruptions", _urlBase, "merchant/v1.0/merchants", merchant);
        var httpClient = new RestClient(url);
        
        var httpRequest = new RestRequest(Method.POST);
        
        httpRequest.AddHeader("Authorization", string.Format($"bearer {_auth.GetToken()}"));
        httpRequest.RequestFormat = DataFormat.Json;
        httpRequest.AddBody(interruption);

        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("interruption:add => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.Created)
        {
            returnModel.Success = true;
            returnModel.Json = response.Content;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => AddInterruption(merchant, interruption));
            }
            // The interruption is serialized with System.Text.Json before the response body is
            // logged, so both the sent data and the reply appear in the log.
            _logger.LogCritical("Erro ao inserir interrupção: {json}", System.Text.Json.JsonSerializer.Serialize(interruption));
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }
    
    /// <summary>
    /// Deletes one interruption by id; only 204 No Content counts as success.
    /// </summary>
    public Utils.GenericSimpleResult RemoveInterruption(string merchant, string interruptionId)
    {
        Utils.GenericSimpleResult returnModel = new();
        
        // For merchant "m1" and id "i1" the URL ends in merchants/m1/interruptions/i1.
        var url = string.Format("{0}{1}/{2}/interruptions/{3}", _urlBase, "merchant/v1.0/merchants", merchant, interruptionId);
        var httpClient = new RestClient(url);
        
        var httpRequest = new RestRequest(Method.DELETE);
        
        httpRequest.AddHeader("Authorization", string.Format($"bearer {_auth.GetToken()}"));
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("interruption:remove => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
        {
            returnModel.Success = true;
            returnModel.Json = response.Content;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => RemoveInterruption(merchant, interruptionId));
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }

    /// <summary>
    /// Builds the comma-separated event-type filter used for polling from nine fixed codes, giving
    /// "PLC,CAN,CFM,CCR,CCD,CCA,RTP,DSP,CON"; types not listed are not requested.
    /// </summary>
    private string FilterEvents()
    {
        var events = new List<string>{"PLC", "CAN", "CFM", "CCR", "CCD", "CCA", "RTP", "DSP", "CON"};
        return string.Join(",", events);
    }
    
    /// <summary>
    /// Polls for new events across several merchants in one request, filtered to the types from
    /// FilterEvents.
    /// </summary>
    public Utils.GenericResult<List<poolingEvent>> EventPolling(List<string> merchants)
    {
        Utils.GenericResult<List<poolingEvent>> returnModel = new();

        // With no merchants the method returns Success false without calling the API, so a caller
        // that keeps polling gets no events and a critical log on each poll.
        if (merchants.Count == 0)
        {
            returnModel.Success = false;
            _logger.LogCritical("Event:Polling => Não há lojas Ifood válidas configuradas");
            return returnModel;
        }
        
        // Polling and acknowledgment live under order/v1.0 rather than merchant/v1.0; this formats
        // to <base>order/v1.0/events:polling.
        var url = string.Format("{0}order/{1}/{2}", _urlBase, "v1.0", "events:polling");
        var httpClient = new RestClient(url);

        var httpRequest = new RestRequest(Method.GET);
        
        httpRequest.AddHeader("Authorization", string.Format($"Bearer {_auth.GetToken()}"));
        // The merchant ids go in a header joined by commas, so ["a", "b"] becomes "a,b". types is
        // added as a parameter, which RestSharp sends in the query string for a GET.
        httpRequest.AddHeader("x-polling-merchants", string.Join(",", merchants));
        httpRequest.AddParameter("types", FilterEvents());
        
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("Event:Polling => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
            returnModel.Result = JsonConvert.DeserializeObject<List<poolingEvent>>(response.Content)!;
            returnModel.Success = true;
            returnModel.Json = response.Content;
        }
        else if (response.StatusCode == System.Net.HttpStatusCode.NotFound || response.StatusCode == System.Net.HttpStatusCode.NoContent)
        {
            // 404 and 204 both mean no pending events. Returning an empty list with Success true
            // lets callers iterate the result without a null check.
            returnModel.Result = new List<poolingEvent>();
            returnModel.Success = true;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                // Refresh replaces the cached token inside the auth service, so every other caller
                // holding the same IIfoodAuthService instance also switches to the new token.
                _auth.Refresh();
                return Repeat(() => EventPolling(merchants));
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }

    /// <summary>
    /// Posts the events as a JSON array. An empty list is treated as done and returns Success true
    /// without making a request.
    /// </summary>
    public Utils.GenericSimpleResult EventAcknowledgment(List<EventAcknowledgment> events)
    {
        Utils.GenericSimpleResult returnModel = new();

        if (events.Count == 0)
        {
            _logger.LogWarning("Event:Acknowledgment => Nenhum evento para retornar");
            returnModel.Success = true;
            return returnModel;
        }
            
        var url = string.Format("{0}order/{1}/{2}", _urlBase, "v1.0", "events/acknowledgment");
        var httpClient = new RestClient(url);

        var httpRequest = new RestRequest(Method.POST);
        
        httpRequest.AddHeader("Authorization", string.Format($"Bearer {_auth.GetToken()}"));
        httpRequest.AddHeader("Content-Type", "application/json");
        httpRequest.RequestFormat = DataFormat.Json;
        httpRequest.AddBody(events);
       
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("Event:Acknowledgment => Http {code}", response.StatusCode);
        
        // Only 202 Accepted counts as success here; the retry after a 401 resends the same list
        // object.
        if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
        {
            returnModel.Success = true;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => EventAcknowledgment(events));
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }

    /// <summary>
    /// Fetches full order details by reference; on a 200 both the parsed Order and the raw body are
    /// returned.
    /// </summary>
    public Utils.GenericResult<Order> Orders(string reference)
    {
        Utils.GenericResult<Order> returnModel = new();
        
        // The reference goes straight into the path, so reference "r1" gives
        // <base>order/v1.0/orders/r1.
        var url = string.Format("{0}order/{1}/{2}/{3}", _urlBase, "v1.0", "orders", reference);
        var httpClient = new RestClient(url);
        
        var httpRequest = new RestRequest(Method.GET);
        
        httpRequest.AddHeader("Authorization", $"bearer {_auth.GetToken()}");
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("Order:Details => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
            returnModel.Result = JsonConvert.DeserializeObject<Order>(response.Content)!;
            returnModel.Success = true;
            returnModel.Json = response.Content;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => Orders(reference));
            }
            _logger.LogCritical(response.Content);
        }

        return returnModel;
    }

    /// <summary>
    /// Posts to the confirm action of an order. The empty anonymous object is attached as the
    /// request body, so the POST carries a JSON body rather than none. Only 202 counts as success.
    /// </summary>
    public Utils.GenericSimpleResult OrdersConfirmation(string reference)
    {
        var emptyStruct = new { };
        Utils.GenericSimpleResult returnModel = new();
        
        var url = string.Format("{0}order/{1}/{2}/{3}/{4}", _urlBase, "v1.0", "orders", reference, "confirm");
        var httpClient = new RestClient(url);

        RestRequest httpRequest = new RestRequest(Method.POST);
        httpRequest.AddHeader("Authorization", string.Format($"Bearer {_auth.GetToken()}"));
        // With ParameterType.RequestBody, RestSharp takes the first argument as the body's content
        // type.
        httpRequest.AddParameter("application/json", emptyStruct, ParameterType.RequestBody);
        
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("Order:Confirmation => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
        {
            returnModel.Success = true;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => OrdersConfirmation(reference));
            }
            _logger.LogCritical(response.Content);
        }

        return returnModel;
    }

    /// <summary>
    /// Uses the same request shape as OrdersConfirmation against the readyToPickup action; success
    /// requires 202.
    /// </summary>
    public Utils.GenericSimpleResult OrdersReadyToPickup(string reference)
    {
        var emptyStruct = new { };
        Utils.GenericSimpleResult returnModel = new();
        
        var url = string.Format("{0}order/{1}/{2}/{3}/{4}", _urlBase, "v1.0", "orders", reference, "readyToPickup");
        var httpClient = new RestClient(url);

        RestRequest httpRequest = new RestRequest(Method.POST);
        httpRequest.AddHeader("Authorization", string.Format($"Bearer {_auth.GetToken()}"));
        httpRequest.AddParameter("application/json", emptyStruct, ParameterType.RequestBody);
        
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("Order:ReadyToPickup => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
        {
            returnModel.Success = true;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => OrdersReadyToPickup(reference));
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }
    
    /// <summary>
    /// Uses the same request shape against the startPreparation action; success requires 202.
    /// </summary>
    public Utils.GenericSimpleResult OrdersStartPreparation(string reference)
    {
        var emptyStruct = new { };
        Utils.GenericSimpleResult returnModel = new();
        
        var url = string.Format("{0}order/{1}/{2}/{3}/{4}", _urlBase, "v1.0", "orders", reference, "startPreparation");
        var httpClient = new RestClient(url);

        RestRequest httpRequest = new RestRequest(Method.POST);
        httpRequest.AddHeader("Authorization", string.Format($"Bearer {_auth.GetToken()}"));
        httpRequest.AddParameter("application/json", emptyStruct, ParameterType.RequestBody);
        
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("Order:StartPreparation => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
        {
            returnModel.Success = true;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => OrdersStartPreparation(reference));
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }
    
    
    /// <summary>
    /// Posts the dispatch action. A 404 is treated as success together with 202, so the result does
    /// not show whether the order was found.
    /// </summary>
    public Utils.GenericSimpleResult OrdersDispatch(string reference)
    {
        var emptyStruct = new { };
        Utils.GenericSimpleResult returnModel = new();
        
        var url = string.Format("{0}order/{1}/{2}/{3}/{4}", _urlBase, "v1.0", "orders", reference, "dispatch");
        var httpClient = new RestClient(url);

        RestRequest httpRequest = new RestRequest(Method.POST);
        httpRequest.AddHeader("Authorization", string.Format($"Bearer {_auth.GetToken()}"));
        httpRequest.AddParameter("application/json", emptyStruct, ParameterType.RequestBody);
        
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("Order:Dispatch => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.Accepted || response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            returnModel.Success = true;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => OrdersDispatch(reference));
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }


    public Utils.GenericSimpleResult CancellationRequested(string reference, string code, string detail)
    {
        // The body is serialized with Newtonsoft, so code "A" and detail "B" are sent as
        // {"cancellationCode":"A","details":"B"}. Calling ToString on a null code throws before
        // any request is made.
        var body = new { cancellationCode= code.ToString(), @details=detail };
        Utils.GenericSimpleResult returnModel = new();
        
        var url = string.Format("{0}order/{1}/{2}/{3}/{4}", _urlBase, "v1.0", "orders", reference, "requestCancellation");
        var httpClient = new RestClient(url);

        RestRequest httpRequest = new RestRequest(Method.POST);
        httpRequest.AddHeader("Authorization", string.Format($"Bearer {_auth.GetToken()}"));
        // Unlike the empty-body actions, the body here is text that is already serialized, which
        // RestSharp sends as it stands.
        httpRequest.AddParameter("application/json",Newtonsoft.Json.JsonConvert.SerializeObject(body), ParameterType.RequestBody);
        
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("Order:CancellationRequested => Http {code}", response.StatusCode);
        
        // As with dispatch, a 404 is mapped to success alongside 202.
        if (response.StatusCode == System.Net.HttpStatusCode.Accepted || response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            returnModel.Success = true;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => CancellationRequested(reference, code, detail));
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }

    /// <summary>
    /// Posts the acceptedCancelation action with an empty JSON body; 202 or 404 counts as success.
    /// </summary>
    public Utils.GenericSimpleResult CancellationAccepted(string reference)
    {
        var emptyStruct = new { };
        Utils.GenericSimpleResult returnModel = new();
        
        var url = string.Format("{0}order/{1}/{2}/{3}/{4}", _urlBase, "v1.0", "orders", reference, "acceptedCancelation");
        var httpClient = new RestClient(url);

        RestRequest httpRequest = new RestRequest(Method.POST);
        httpRequest.AddHeader("Authorization", string.Format($"Bearer {_auth.GetToken()}"));
        httpRequest.AddParameter("application/json", emptyStruct, ParameterType.RequestBody);
        
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("Order:CancellationAccepted => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.Accepted || response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            returnModel.Success = true;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => CancellationAccepted(reference));
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }
    
    
    /// <summary>
    /// Posts the denyCancellation action with an empty JSON body; 202 or 404 counts as success.
    /// </summary>
    public Utils.GenericSimpleResult CancellationDenied(string reference)
    {
        var emptyStruct = new { };
        Utils.GenericSimpleResult returnModel = new();
        
        var url = string.Format("{0}order/{1}/{2}/{3}/{4}", _urlBase, "v1.0", "orders", reference, "denyCancellation");
        var httpClient = new RestClient(url);

        RestRequest httpRequest = new RestRequest(Method.POST);
        httpRequest.AddHeader("Authorization", string.Format($"Bearer {_auth.GetToken()}"));
        httpRequest.AddParameter("application/json", emptyStruct, ParameterType.RequestBody);
        
        var response = httpClient.Execute(httpRequest);
        
        _logger.LogTrace("Order:CancellationDenied => Http {code}", response.StatusCode);
        
        if (response.StatusCode == System.Net.HttpStatusCode.Accepted || response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            returnModel.Success = true;
        }
        else
        {
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !_repeating)
            {
                _auth.Refresh();
                return Repeat(() => CancellationDenied(reference));
            }
            _logger.LogCritical(response.Content);
        }
        
        return returnModel;
    }

}

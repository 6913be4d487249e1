/*
 * Holds one HttpClient, hands that same instance out through GetHttpClient, and disposes it when
 * the proxy is disposed.
 */
using System;
using System.Net.Http;
using Firebase;

namespace ZalvoTo;

public class ClientProxy : IHttpClientProxy, IDisposable
{
    private HttpClient _client;
    
    /// <summary>
    /// A null timeout falls back to ten seconds.
    /// </summary>
    public ClientProxy(TimeSpan? timeout)
    {
        _client = new HttpClient
        {
            Timeout = timeout ?? TimeSpan.FromSeconds(10),
        };
    }
    
    public void Dispose()
    {
        _client?.Dispose();
    }

    public HttpClient GetHttpClient() => _client;
}

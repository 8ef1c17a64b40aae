using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Brivodex.AddIn.Core.Framework.Auth;

/// <summary>
/// Sends each request with the user's access token; an expired token throws
/// SecurityTokenExpiredException before anything is sent, and a 401 reply is handed back as it is.
/// </summary>
public class HttpService : IHttpService {
    private readonly HttpClient _httpClient;
    private readonly string _accessToken;
    private readonly DateTime _validTo;

    public HttpService(HttpClient httpClient, string accessToken) {
        _httpClient = httpClient;
        _accessToken = accessToken;
        _validTo = new JsonWebToken(accessToken).ValidTo;
    }

    public Task<HttpResponseMessage> GetAsync(Uri uri) {
        return SendAsync(new HttpRequestMessage(HttpMethod.Get, uri));
    }

    public Task<HttpResponseMessage> PostAsync(Uri uri, HttpContent content) {
        return SendAsync(new HttpRequestMessage(HttpMethod.Post, uri) { Content = content });
    }

    private Task<HttpResponseMessage> SendAsync(HttpRequestMessage request) {
        if (_validTo < DateTime.UtcNow)
            throw new SecurityTokenExpiredException($"The access token expired at {_validTo:u}.") { Expires = _validTo };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
        return _httpClient.SendAsync(request);
    }
}

/*
 * GET and POST sender that the API classes take in place of a bare HttpClient.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Brivodex.AddIn.Core.Framework.Auth;

public interface IHttpService {
    Task<HttpResponseMessage> GetAsync(Uri uri);
    Task<HttpResponseMessage> PostAsync(Uri uri, HttpContent content);
}

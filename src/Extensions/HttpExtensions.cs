using System;
using System.Net;
using System.Net.Http;

namespace Brivodex.AddIn.Core.Framework.Extensions;

public static class HttpExtensions {
    /// <summary>
    /// Appends the segments to the builder's path, keeping any path the base URL already has.
    /// </summary>
    public static UriBuilder AddPathSegment(this UriBuilder uriBuilder, params string[] segments) {
        uriBuilder.Path = uriBuilder.Path.TrimEnd('/') + "/" + string.Join("/", segments);
        return uriBuilder;
    }

    public static bool IsUnauthorizedStatusCode(this HttpResponseMessage response) {
        return response.StatusCode == HttpStatusCode.Unauthorized;
    }
}

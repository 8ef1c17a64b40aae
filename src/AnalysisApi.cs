/*
 * Talks to the Brivodex HTTP API to start an analysis and then poll its result until it is no
 * longer pending. PostAnalysis uploads a file as multipart form data and returns the response's
 * Location header, while PollAnalysis and PollOptimization GET a result URI repeatedly through a
 * Polly retry policy that fires only while the parsed result is still pending. Each poll request
 * goes through GetAnalysis, which keeps both the typed AnalysisDto and the raw JSON of the result
 * node. Expired tokens and results still pending after the last retry are returned as OneOf values
 * instead of being thrown.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Brivodex.AddIn.Core.Framework.Api.Dtos;
using Brivodex.AddIn.Core.Framework.Auth;
using Brivodex.AddIn.Core.Framework.Config;
using Brivodex.AddIn.Core.Framework.Extensions;
using Brivodex.AddIn.Core.Framework.Json;
using OneOf;
using Polly;

namespace Brivodex.AddIn.Core.Framework.Api; 

public class AnalysisApi : IAnalysisApi {
    private readonly IJsonConverter _jsonConverter;
    private readonly IHttpService _httpService;
    private readonly string _baseApi;
    /// <summary>
    /// Counts retries after the first request, so PollAnalysis makes at most 31 GETs with about 30
    /// seconds of waiting between them.
    /// </summary>
    private const int POLL_ANALYSIS_RETRY_COUNT = 30;
    private const int POLLING_INTERVAL_SECONDS = 1;
    /// <summary>
    /// With the one-second interval, optimization polling makes at most 61 requests and waits about
    /// 60 seconds in total.
    /// </summary>
    private const int POLL_OPTIMIZATION_RETRY_COUNT = 60;

    public AnalysisApi(IHttpService httpService, IAppSettings settings, IJsonConverter jsonConverter) {
        _httpService = httpService;
        _jsonConverter = jsonConverter;
        _baseApi = settings.BrivodexApiUrl;
    }

    public async Task<OneOf<AnalysisApiResult, SecurityTokenExpiredException, TimedOutAnalysis, JsonConversionFailed>>
        PollAnalysis(Uri analysisResultLocation) {
        // A pending result triggers another attempt after one second, but a JsonConversionFailed
        // is never pending, so it ends the loop at once. When the retries run out, Polly hands
        // back the last result instead of throwing.
        try {
            var maybeValidAnalysisApiResult = await Policy
                .HandleResult<OneOf<AnalysisApiResult, JsonConversionFailed>>(AnalysisIsPending)
                .WaitAndRetryAsync(POLL_ANALYSIS_RETRY_COUNT,
                    _ => TimeSpan.FromSeconds(POLLING_INTERVAL_SECONDS)).ExecuteAsync(() => GetAnalysis(analysisResultLocation));

            if (maybeValidAnalysisApiResult.IsValid() == false)
                return maybeValidAnalysisApiResult.AsJsonConversionFailed();
            var validAnalysisResult = maybeValidAnalysisApiResult.AsAnalysisApiResult();

            // Still pending here means all 30 retries were used up.
            if (validAnalysisResult.analysisDto.State == ResultState.Pending)
                return new TimedOutAnalysis(validAnalysisResult.analysisDto);
            return validAnalysisResult;
        }
        catch (SecurityTokenExpiredException e) {
            return e;
        }
    }

    /// <summary>
    /// Retry condition for PollAnalysis: a parse failure counts as final, not pending.
    /// </summary>
    private bool AnalysisIsPending(OneOf<AnalysisApiResult, JsonConversionFailed> r) {
        return r.IsT0 && r.AsT0.analysisDto.State == ResultState.Pending;
    }

    private static OneOf<AnalysisApiResult, SecurityTokenExpiredException, TimedOutAnalysis, JsonConversionFailed>
        TimedOutOrSuccessfulAnalysis(
            AnalysisApiResult validAnalysisResult) {
        // Either the analysis state or the optimization status still being Pending after the last
        // retry yields TimedOutAnalysis.
        if (validAnalysisResult.analysisDto.State == ResultState.Pending
            || OptimizationIsPending(validAnalysisResult))
            return new TimedOutAnalysis(validAnalysisResult.analysisDto);
        return validAnalysisResult;
    }

    private async Task<OneOf<AnalysisApiResult, JsonConversionFailed>> GetAnalysis(Uri analysisUri) {
        var response = await _httpService.GetAsync(analysisUri);
        response.EnsureSuccessStatusCode();
        var resultStr = response.Content.ReadAsStringAsync().Result;
        // The body is parsed twice: once as a JSON tree to cut out the raw result subtree, and
        // once into AnalysisDto by the converter.
        var result = System.Text.Json.Nodes.JsonNode.Parse(resultStr);
        // rawResult is null when the body has no result property or that property is JSON null.
        var rawResult = result["result"]?.ToJsonString();
        return _jsonConverter.Deserialize<AnalysisDto>(resultStr)
            .Match<OneOf<AnalysisApiResult, JsonConversionFailed>>(analysisDto => new AnalysisApiResult(analysisDto, rawResult),
                jsonConversionFailed => jsonConversionFailed);
    }

    public async Task<OneOf<AnalysisApiResult, SecurityTokenExpiredException, TimedOutAnalysis, JsonConversionFailed>>
        PollOptimization(Uri optimizationResultLocation) {
        try {
            // Retries only while the optimization status is Pending. An analysis whose own State
            // is Pending but whose optimization is not pending stops the loop and is then reported
            // as timed out below.
            var maybeValidAnalysisApiResult = await Policy
                .HandleResult<OneOf<AnalysisApiResult, JsonConversionFailed>>(OptimizationIsPending)
                .WaitAndRetryAsync(POLL_OPTIMIZATION_RETRY_COUNT, _ => TimeSpan.FromSeconds(POLLING_INTERVAL_SECONDS))
                .ExecuteAsync(() => GetAnalysis(optimizationResultLocation));

            return maybeValidAnalysisApiResult.Match<OneOf<AnalysisApiResult, SecurityTokenExpiredException,
                TimedOutAnalysis, JsonConversionFailed>>(
                validAnalysisResult => TimedOutOrSuccessfulAnalysis(validAnalysisResult),
                jsonConversionFailed => jsonConversionFailed);
        }
        catch (SecurityTokenExpiredException e) {
            return e;
        }
    }

    /// <summary>
    /// A response without a result object, like one without optimization data, does not count as
    /// pending.
    /// </summary>
    private static bool OptimizationIsPending(OneOf<AnalysisApiResult, JsonConversionFailed> maybeValidAnalysisApiResult) {
        return maybeValidAnalysisApiResult.IsValid() && maybeValidAnalysisApiResult.AsAnalysisApiResult()
            .analysisDto.Result?.OptimizationResult.Status == OptimizationResultState.Pending;
    }

    public OneOf<Uri, SecurityTokenExpiredException> PostAnalysis(Stream stream, string fileName,
        string material, int batchSize, string analysisProfileId) {
        // Appends v3 and analysis as path segments to the configured base URL.
        var uriBuilder = new UriBuilder(_baseApi).AddPathSegment("v3", "analysis");

        // The form field names are what the server reads, and the file part uses fileName as its
        // file name. StreamContent reads from the stream when the request is sent, so the stream
        // must stay readable until then.
        var content = new MultipartFormDataContent {
            { new StringContent(material), "material" },
            { new StringContent(batchSize.ToString()), "batch_size" },
            { new StringContent(analysisProfileId), "profile_id" },
            { new StreamContent(stream), "file", fileName }
        };

        var response = _httpService.PostAsync(uriBuilder.Uri, content).Result;

        // A 401 is turned into a value before the general status check, so it never throws.
        if (response.IsUnauthorizedStatusCode()) return new SecurityTokenExpiredException();

        response.EnsureSuccessStatusCode();

        // This is null when the response has no Location header.
        return response.Headers.Location;
    }
}

/// <summary>
/// Shorthands over the analysis OneOf: T0 is the parsed result and T1 the parse failure. The As
/// methods throw when called on the other case.
/// </summary>
public static class Extensions {
    public static bool IsValid(this OneOf<AnalysisApiResult, JsonConversionFailed> maybeValidAnalysisApiResult) {
        return maybeValidAnalysisApiResult.IsT0;
    }
    
    public static JsonConversionFailed AsJsonConversionFailed(this OneOf<AnalysisApiResult, JsonConversionFailed> maybeValidAnalysisApiResult) {
        return maybeValidAnalysisApiResult.AsT1;
    }

    public static AnalysisApiResult AsAnalysisApiResult(
        this OneOf<AnalysisApiResult, JsonConversionFailed> maybeValidAnalysisApiResult) {
        return maybeValidAnalysisApiResult.AsT0;
    }
}

/*
 * Tests the API classes against a scripted HttpMessageHandler. Each test queues status and body
 * pairs, calls the API, and then checks both the returned value and the recorded requests. Tokens
 * are unsigned JWTs whose exp is set relative to now, and exp is all HttpService reads. The
 * request counts in the polling tests pin the polling budgets: 31 requests for an analysis and 61
 * for an optimization. OneOf cases are checked by index, and the order differs by method: for
 * PollAnalysis, T1 is an expired token, T2 a timeout and T3 a conversion failure, while
 * GetAnalysisProfileInfo has conversion failure as T1 and 401 as T2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Brivodex.AddIn.Core.Framework.Api;
using Brivodex.AddIn.Core.Framework.Api.Dtos;
using Brivodex.AddIn.Core.Framework.Auth;
using Brivodex.AddIn.Core.Framework.Config;
using Brivodex.AddIn.Core.Framework.ErrorTracking;
using Brivodex.AddIn.Core.Framework.Json;
using Brivodex.AddIn.Core.Model.Analysis;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Brivodex.AddIn.Core.Tests;

public class ApiTests {
    /// <summary>
    /// Sent as the Location header of every Created reply, and polled as the analysis address.
    /// </summary>
    private const string LOCATION = "http://analysis.test/api/v3/analysis/a1";
    /// <summary>
    /// One cost part with total 3 = preparation 1 + processing 2, reused for all five parts.
    /// </summary>
    private const string COSTS = "\"total_costs\":3,\"preparation_costs\":1,\"processing_costs\":2";

    /// <summary>
    /// Answers with the queued replies, repeating the last one, and records every request.
    /// </summary>
    private class ScriptedHandler : HttpMessageHandler {
        /// <summary>
        /// The last reply is peeked rather than dequeued, so a single queued pending reply answers
        /// every poll, which lets the timeout tests run to the end of the budget.
        /// </summary>
        public readonly Queue<(HttpStatusCode, string)> Replies = new();
        public readonly List<HttpRequestMessage> Requests = new();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) {
            Requests.Add(request);
            // With two replies queued, the first call dequeues the first and every later call gets
            // the second. An empty queue makes Peek throw InvalidOperationException.
            var (status, body) = Replies.Count > 1 ? Replies.Dequeue() : Replies.Peek();
            var response = new HttpResponseMessage(status) { Content = new StringContent(body) };
            // PostAnalysis returns this header as its location.
            if (status == HttpStatusCode.Created) response.Headers.Location = new Uri(LOCATION);
            return Task.FromResult(response);
        }
    }

    private readonly ScriptedHandler _handler = new();
    private readonly JsonConverter _jsonConverter = new(new JsonSerializerOptionsProvider().SnakeCase(), new EmptyTracker());

    /// <summary>
    /// A negative tokenMinutesLeft gives a token that is already expired, so HttpService throws
    /// before the handler sees any request.
    /// </summary>
    private HttpService HttpService(int tokenMinutesLeft = 60) {
        var exp = DateTimeOffset.UtcNow.AddMinutes(tokenMinutesLeft).ToUnixTimeSeconds();
        var token = Base64UrlEncoder.Encode("{\"alg\":\"none\"}") + "." + Base64UrlEncoder.Encode($"{{\"exp\":{exp}}}") + ".";
        return new HttpService(new HttpClient(_handler), token);
    }

    private AnalysisApi AnalysisApi(int tokenMinutesLeft = 60) {
        // No trailing slash here, while the profile test uses one; both must still give a single
        // slash before the version segment.
        return new AnalysisApi(HttpService(tokenMinutesLeft), new AppSettings("http://analysis.test/api"), _jsonConverter);
    }

    private void Reply(HttpStatusCode status, string body = "") {
        _handler.Replies.Enqueue((status, body));
    }

    /// <summary>
    /// A null result leaves the result property out of the JSON; otherwise the given text is
    /// spliced in unchanged.
    /// </summary>
    private void ReplyAnalysis(string state, string result = null) {
        var resultJson = result == null ? "" : $",\"result\":{result}";
        Reply(HttpStatusCode.OK,
            $"{{\"id\":\"a1\",\"state\":\"{state}\",\"material\":\"steel\",\"batch_size\":5,\"file_name\":\"p.step\"{resultJson}}}");
    }

    [Fact]
    public async Task PostAnalysis_UploadsThePartWithTheTokenAndReturnsTheLocation_Or401AsExpiredToken() {
        Reply(HttpStatusCode.Created);
        Reply(HttpStatusCode.Unauthorized);
        var api = AnalysisApi();

        // The first call gets the Created reply, the second the Unauthorized one.
        var location = api.PostAnalysis(new MemoryStream(new byte[] { 1, 2 }), "p.step", "steel", 5, "full");
        var unauthorized = api.PostAnalysis(new MemoryStream(), "p.step", "steel", 5, "full");

        Assert.Equal(new Uri(LOCATION), location.AsT0);
        // A 401 reply maps to the same exception type that HttpService throws for an expired
        // token.
        Assert.IsType<SecurityTokenExpiredException>(unauthorized.Value);
        var request = _handler.Requests[0];
        Assert.Equal(HttpMethod.Post, request.Method);
        Assert.Equal("http://analysis.test/api/v3/analysis", request.RequestUri.ToString());
        Assert.Equal("Bearer", request.Headers.Authorization.Scheme);
        // The multipart body carries the form field names and the uploaded file name.
        var body = await request.Content.ReadAsStringAsync();
        Assert.Contains("name=batch_size", body);
        Assert.Contains("filename=p.step", body);
    }

    [Fact]
    public async Task PollAnalysis_WaitsWhilePendingAndReturnsTheParsedAnalysisWithItsRawResult() {
        ReplyAnalysis("pending");
        const string result = "{\"type\":\"issues\",\"issues\":[{\"name\":\"thin_wall\"}],\"design_advice\":{\"addressed_issues\":[\"thin_wall\"]}}";
        ReplyAnalysis("finished", result);

        var polled = await AnalysisApi().PollAnalysis(new Uri(LOCATION));

        var dto = polled.AsT0.analysisDto;
        // One pending reply followed by one finished reply; stopping at pending would give a count
        // of 1.
        Assert.Equal(2, _handler.Requests.Count);
        Assert.Equal(ResultState.Finished, dto.State);
        Assert.Equal(5, dto.BatchSize);
        Assert.Equal(ResultType.Issues, dto.Result.Type);
        Assert.Equal("thin_wall", dto.Result.DesignAdvice.AddressedIssues.Single());
        // rawResult is the exact text of the result property, not a re-serialization.
        Assert.Equal(result, polled.AsT0.rawResult);
    }

    [Fact]
    public async Task PollAnalysis_StopsAtOnceOnAReplyMissingARequiredField() {
        // This reply lacks material, batch_size and file_name, so deserialization fails on a
        // required field.
        Reply(HttpStatusCode.OK, "{\"id\":\"a1\",\"state\":\"pending\"}");
        ReplyAnalysis("finished");

        var polled = await AnalysisApi().PollAnalysis(new Uri(LOCATION));

        Assert.Equal(typeof(AnalysisDto), polled.AsT3.TargetType);
        // One request shows that a conversion failure ends polling instead of retrying.
        Assert.Single(_handler.Requests);
    }

    [Fact]
    public async Task PollAnalysis_ReturnsAnExpiredTokenWithoutSendingARequest() {
        ReplyAnalysis("finished");

        var polled = await AnalysisApi(tokenMinutesLeft: -1).PollAnalysis(new Uri(LOCATION));

        Assert.True(polled.IsT1);
        // No request is recorded, because HttpService throws first and PollAnalysis returns the
        // exception as T1.
        Assert.Empty(_handler.Requests);
    }

    [Fact]
    public async Task PollAnalysis_TimesOutWhenStillPendingAfterTheBudget() {
        ReplyAnalysis("pending");

        var polled = await AnalysisApi().PollAnalysis(new Uri(LOCATION));

        Assert.Equal("a1", polled.AsT2.analysisDto.Id);
        // The single pending reply repeats, so the count equals PollAnalysis's request budget.
        Assert.Equal(31, _handler.Requests.Count);
    }

    [Fact]
    public async Task PollOptimization_WaitsForTheOptimizationAndItsSuggestionsMapToTheModel() {
        ReplyAnalysis("pending");
        // Three replies in order: pending without a result, finished with the optimization
        // pending, and finished with suggestions.
        ReplyAnalysis("finished", "{\"type\":\"cost_calculation\",\"optimization_result\":{\"status\":\"pending\"}}");
        ReplyAnalysis("finished", "{\"type\":\"cost_calculation\",\"optimization_result\":{\"status\":\"finished\"," +
            "\"suggestions\":[{\"cost_calculation\":{\"total_costs\":8.5},\"cost_saving\":\"15%\",\"title\":\"Thinner\",\"model_id\":7}]}}");

        var api = AnalysisApi();

        // Two calls fit three requests only if this first one stops at the result-less pending
        // reply and returns T2. The second call then polls past the pending optimization to the
        // suggestions.
        var withoutResult = await api.PollOptimization(new Uri(LOCATION));
        var polled = await api.PollOptimization(new Uri(LOCATION));

        Assert.True(withoutResult.IsT2);
        var suggestion = polled.AsT0.analysisDto.Result.OptimizationResult.Suggestions.Single().ToModel();
        Assert.Equal(3, _handler.Requests.Count);
        Assert.Equal((8.5, "15%", "Thinner", 7), (suggestion.TotalCosts, suggestion.CostSaving, suggestion.Title, suggestion.ModelId));
    }

    [Fact]
    public async Task PollOptimization_TimesOutWhenTheOptimizationIsStillPendingAfterTheBudget() {
        ReplyAnalysis("finished", "{\"type\":\"cost_calculation\",\"optimization_result\":{\"status\":\"pending\"}}");

        var polled = await AnalysisApi().PollOptimization(new Uri(LOCATION));

        Assert.True(polled.IsT2);
        // The repeated pending optimization reply pins PollOptimization's budget at 61 requests.
        Assert.Equal(61, _handler.Requests.Count);
    }

    [Fact]
    public async Task GetAnalysisProfileInfo_MapsTheProfiles_Or401AsExpiredToken_OrBadJsonAsConversionFailure() {
        Reply(HttpStatusCode.OK, "{\"user_id\":\"u1\",\"profiles\":[{\"profile_id\":\"full\",\"profile_name\":\"Full costs\"}]}");
        Reply(HttpStatusCode.Unauthorized);
        // No profiles field: this is the conversion-failure case.
        Reply(HttpStatusCode.OK, "{\"user_id\":\"u1\"}");
        // The trailing slash still yields a single slash before v4.
        var api = new AnalysisProfileApi(HttpService(), new AppSettings("http://analysis.test/api/"), _jsonConverter);

        var info = (await api.GetAnalysisProfileInfo()).AsT0;
        var unauthorized = await api.GetAnalysisProfileInfo();
        var badJson = await api.GetAnalysisProfileInfo();

        Assert.Equal("http://analysis.test/api/v4/analysis-profile-info", _handler.Requests[0].RequestUri.ToString());
        Assert.Equal("u1", info.UserId);
        Assert.Equal(("Full costs", "full"), (info.Profiles.Single().Name, info.Profiles.Single().Id));
        // Here a 401 is T2 and bad JSON is T1, the reverse of PollAnalysis's order.
        Assert.True(unauthorized.IsT2);
        Assert.True(badJson.IsT1);
    }

    [Fact]
    public void CostCalculation_MapsEveryCostPart_OrObfuscatesANonsufficientOne() {
        var json = $"{{\"status\":\"success\",\"currency\":\"EUR\",\"total_costs\":15,\"material\":{{{COSTS},\"price_per_metric_ton\":900}}," +
            $"\"scrap\":{{{COSTS}}},\"cutting\":{{{COSTS},\"feed_rate\":2}},\"bending\":{{{COSTS}}},\"welding\":{{{COSTS},\"feed_rate\":1}}}}";

        // The cast throws unless a success status maps to SuccessfulCostCalculation.
        var costs = (SuccessfulCostCalculation)_jsonConverter.Deserialize<CostCalculationDto>(json).AsT0.ToCostCalculation();
        var obfuscated = _jsonConverter.Deserialize<CostCalculationDto>("{\"status\":\"nonsufficient\"}").AsT0.ToCostCalculation();

        Assert.Equal(("EUR", 15.0), (costs.Currency, costs.TotalCosts));
        foreach (var part in new[] { costs.Material, costs.Scrap, costs.Cutting, costs.Bending, costs.Welding })
            Assert.Equal((3.0, 1.0, 2.0), (part.TotalCosts, part.PreparationCosts, part.ProcessingCosts));
        Assert.IsType<ObfuscatedCostCalculation>(obfuscated);
    }

    [Fact]
    public void ToString_ShowsTheResultAsSnakeCaseAndTheAnalysisIndented() {
        // Only Type is set, yet the unset optimization result still serializes as an object with
        // status undefined, the enum's first value.
        var result = new ResultDto { Type = ResultType.CostCalculation };
        var analysis = new AnalysisDto { Id = "a1", BatchSize = 5, Result = result };

        Assert.Contains("\"type\":\"cost_calculation\",", result.ToString());
        Assert.Contains("\"optimization_result\":{\"status\":\"undefined\"", result.ToString());
        // AnalysisDto prints indented with PascalCase names, unlike ResultDto's compact
        // snake_case.
        Assert.Contains("\n  \"BatchSize\": 5,", analysis.ToString());
    }
}

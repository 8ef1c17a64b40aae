// Does with the library what the add-in does:
// dotnet run --project example -- <service url> <file> <material> <batch size> [profile id]
using Brivodex.AddIn.Core.Framework.Api;
using Brivodex.AddIn.Core.Framework.Auth;
using Brivodex.AddIn.Core.Framework.Config;
using Brivodex.AddIn.Core.Framework.ErrorTracking;
using Brivodex.AddIn.Core.Framework.Json;
using Brivodex.AddIn.Core.Model.Analysis;
using Microsoft.IdentityModel.Tokens;

// Needs at least four arguments: a missing one throws IndexOutOfRangeException, and a non-numeric
// batch size makes int.Parse throw FormatException.
var (url, path, material, batchSize) = (args[0], args[1], args[2], int.Parse(args[3]));

// Stand-in for sign-in: an unsigned JWT, made here, valid for an hour.
var expires = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
// Header and payload are base64url-encoded JSON and the signature part is empty. HttpService reads
// only exp from the token, and the server under stubs reads sub back as the user id.
var token = Base64UrlEncoder.Encode("{\"alg\":\"none\"}") + "."
    + Base64UrlEncoder.Encode($"{{\"sub\":\"example-user\",\"exp\":{expires}}}") + ".";
var httpService = new HttpService(new HttpClient(), token);
var settings = new AppSettings(url);
// Snake-case naming maps properties such as BatchSize to batch_size. EmptyTracker drops each
// caught JsonException, which still comes back as a JsonConversionFailed value.
var jsonConverter = new JsonConverter(new JsonSerializerOptionsProvider().SnakeCase(), new EmptyTracker());
var profileApi = new AnalysisProfileApi(httpService, settings, jsonConverter);
var analysisApi = new AnalysisApi(httpService, settings, jsonConverter);

if (!(await profileApi.GetAnalysisProfileInfo()).TryPickT0(out var profileInfo, out var profilesFailed))
    return Fail("Fetching the profiles", profilesFailed.Value);
Console.WriteLine($"Analysis profiles of {profileInfo.UserId}:");
foreach (var profile in profileInfo.Profiles) Console.WriteLine($"  {profile.Id}: {profile.Name}");
// Without a fifth argument the first listed profile is used, so an empty profile list throws here.
var profileId = args.Length > 4 ? args[4] : profileInfo.Profiles[0].Id;

using var file = File.OpenRead(path);
// PostAnalysis is not awaited. The tests show that a 401 reply also lands in its second case, as a
// SecurityTokenExpiredException.
if (!analysisApi.PostAnalysis(file, Path.GetFileName(path), material, batchSize, profileId)
        .TryPickT0(out var location, out var expiredToken))
    return Fail("Submitting the part", expiredToken);
Console.WriteLine($"Submitted with profile {profileId}, location: {location}");

if (!(await analysisApi.PollAnalysis(location)).TryPickT0(out var analysis, out var analysisFailed))
    return Fail("Waiting for the analysis", analysisFailed.Value);
var result = analysis.analysisDto.Result;
Console.WriteLine($"Analysis {analysis.analysisDto.State}: {result}");
// A result without a cost calculation, such as an issues result, ends the run here with exit code
// 0.
if (result.CostCalculation == null) return 0;
Console.WriteLine(result.CostCalculation.ToCostCalculation() is SuccessfulCostCalculation costs
    ? $"Total costs: {costs.TotalCosts} {costs.Currency} (material {costs.Material.TotalCosts}, scrap {costs.Scrap.TotalCosts}, " +
      $"cutting {costs.Cutting.TotalCosts}, bending {costs.Bending.TotalCosts}, welding {costs.Welding.TotalCosts})"
    : "The cost calculation is obfuscated.");

// The same location is polled again, this time until the optimization result leaves pending.
if (!(await analysisApi.PollOptimization(location)).TryPickT0(out var optimization, out var optimizationFailed))
    return Fail("Waiting for the optimization", optimizationFailed.Value);
Console.WriteLine("Suggestions:");
foreach (var suggestion in optimization.analysisDto.Result.OptimizationResult.Suggestions.Select(dto => dto.ToModel()))
    Console.WriteLine($"  {suggestion.Title} (model {suggestion.ModelId}): {suggestion.TotalCosts}, saves {suggestion.CostSaving}");
return 0;

// Prints the failure's ToString and returns 1, which the top-level return hands out as the process
// exit code.
static int Fail(string step, object failure) {
    Console.WriteLine($"{step} failed: {failure}");
    return 1;
}

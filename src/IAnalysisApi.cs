/*
 * Contract for uploading a file for analysis and polling its analysis and optimization results.
 * The poll methods report success, an expired token, a timeout or a parse failure as one OneOf
 * value, while the upload returns the result location or an expired token.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Brivodex.AddIn.Core.Framework.Json;
using OneOf;

namespace Brivodex.AddIn.Core.Framework.Api;

public interface IAnalysisApi {
    Task<OneOf<AnalysisApiResult, SecurityTokenExpiredException, TimedOutAnalysis, JsonConversionFailed>>
        PollAnalysis(
            Uri analysisResultLocation);

    Task<OneOf<AnalysisApiResult, SecurityTokenExpiredException, TimedOutAnalysis, JsonConversionFailed>>
        PollOptimization(
            Uri optimizationResultLocation);

    OneOf<Uri, SecurityTokenExpiredException> PostAnalysis(Stream stream,
        string fileName, string material, int batchSize, string analysisProfileId);
}

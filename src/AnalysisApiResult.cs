using Brivodex.AddIn.Core.Framework.Api.Dtos;

namespace Brivodex.AddIn.Core.Framework.Api;

/// <summary>
/// The parsed analysis and the raw JSON of its "result" property (null when absent).
/// </summary>
public record AnalysisApiResult(AnalysisDto analysisDto, string rawResult);

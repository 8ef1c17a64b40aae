using Brivodex.AddIn.Core.Framework.Api.Dtos;

namespace Brivodex.AddIn.Core.Framework.Api;

/// <summary>
/// Still pending when the polling budget ran out; carries the last DTO.
/// </summary>
public record TimedOutAnalysis(AnalysisDto analysisDto);

/*
 * Holds the optimization status, read from snake-case text and Undefined when absent. It also
 * holds the original design and its suggestions, which default to empty objects.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Brivodex.AddIn.Core.Framework.Json;

namespace Brivodex.AddIn.Core.Framework.Api.Dtos; 

public class OptimizationResultDto { 
    [JsonConverter(typeof(SnakeCaseJsonStringEnumConverter))]
    public OptimizationResultState Status { get; set; } = OptimizationResultState.Undefined;

    public SuggestionDto Original { get; set; } = new();
    public List<SuggestionDto> Suggestions { get; set; } = new();
}

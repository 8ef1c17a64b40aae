/*
 * Holds the analysis result payload. Type must be present, and issues, design advice and cost
 * calculation stay null when absent, while OptimizationResult defaults to an empty object.
 * ToString serializes with a fresh snake-case converter and an EmptyTracker.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Brivodex.AddIn.Core.Framework.ErrorTracking;
using Brivodex.AddIn.Core.Framework.Json;

namespace Brivodex.AddIn.Core.Framework.Api.Dtos;

public class ResultDto {
    [JsonRequired, JsonConverter(typeof(SnakeCaseJsonStringEnumConverter))] public ResultType Type { get; set; }

    public List<IssueDto> Issues { get; set; }

    public DesignAdviceDto DesignAdvice { get; set; }

    public CostCalculationDto CostCalculation { get; set; }

    public OptimizationResultDto OptimizationResult { get; set; } = new();

    public override string ToString() {
        var jsonConverter =
            new Json.JsonConverter(new JsonSerializerOptionsProvider().SnakeCase(), new EmptyTracker());
        return jsonConverter.SerializeUnsafe(this);
    }
}

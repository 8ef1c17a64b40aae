/*
 * String enum converter that writes and reads names in lower snake case, so CostCalculation
 * matches cost_calculation.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brivodex.AddIn.Core.Framework.Json;

public class SnakeCaseJsonStringEnumConverter : JsonStringEnumConverter {
    public SnakeCaseJsonStringEnumConverter() : base(JsonNamingPolicy.SnakeCaseLower) { }
}

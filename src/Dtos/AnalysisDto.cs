/*
 * Deserialized shape of an analysis status response. Every field except Result is required, so a
 * body missing one fails to deserialize, and State is read from snake-case text. ToString prints
 * indented JSON using default serializer options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Brivodex.AddIn.Core.Framework.Json;
using OneOf;

namespace Brivodex.AddIn.Core.Framework.Api.Dtos;

public class AnalysisDto {
    [JsonRequired] public string Id { get; set; }
    [JsonRequired, JsonConverter(typeof(SnakeCaseJsonStringEnumConverter))]public ResultState State { get; set; }
    [JsonRequired] public string Material { get; set; }
    [JsonRequired] public int BatchSize { get; set; }

    [JsonRequired]
    public string FileName { get; set; }

    public ResultDto Result { get; set; }

    public override string ToString() {
        return JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
    }
}

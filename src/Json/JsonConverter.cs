using System.Text.Json;
using Brivodex.AddIn.Core.Framework.ErrorTracking;
using OneOf;

namespace Brivodex.AddIn.Core.Framework.Json;

public class JsonConverter : IJsonConverter {
    private readonly JsonSerializerOptions _options;
    private readonly IErrorTracker _tracker;

    public JsonConverter(JsonSerializerOptions options, IErrorTracker tracker) {
        _options = options;
        _tracker = tracker;
    }

    /// <summary>
    /// A JsonException (missing required field, unknown enum name) is reported to the tracker and
    /// returned as a value.
    /// </summary>
    public OneOf<T, JsonConversionFailed> Deserialize<T>(string json) {
        try {
            return JsonSerializer.Deserialize<T>(json, _options);
        }
        catch (JsonException e) {
            _tracker.TrackException(e);
            return new JsonConversionFailed(typeof(T), e.Message);
        }
    }

    public string SerializeUnsafe(object value) {
        return JsonSerializer.Serialize(value, _options);
    }
}

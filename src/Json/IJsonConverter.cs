/*
 * Deserializes JSON to T. A failure comes back as the second OneOf case instead of an exception.
 */
using OneOf;

namespace Brivodex.AddIn.Core.Framework.Json;

public interface IJsonConverter {
    OneOf<T, JsonConversionFailed> Deserialize<T>(string json);
}

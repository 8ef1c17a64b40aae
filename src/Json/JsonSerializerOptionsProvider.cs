using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brivodex.AddIn.Core.Framework.Json;

public class JsonSerializerOptionsProvider {
    /// <summary>
    /// Populate fills existing objects, so get-only collections such as
    /// DesignAdviceDto.AddressedIssues are read too.
    /// </summary>
    public JsonSerializerOptions SnakeCase() {
        return new JsonSerializerOptions {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate
        };
    }
}

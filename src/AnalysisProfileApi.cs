/*
 * Fetches user analysis profile info from the v4 analysis-profile-info endpoint, deserializes it
 * into UserAnalysisProfileInfoDto and maps that to the model through ToModel. A 401 comes back as
 * a SecurityTokenExpiredException value and an unreadable body as JsonConversionFailed.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Brivodex.AddIn.Core.Framework.Api.Dtos;
using Brivodex.AddIn.Core.Framework.Auth;
using Brivodex.AddIn.Core.Framework.Config;
using Brivodex.AddIn.Core.Framework.Extensions;
using Brivodex.AddIn.Core.Framework.Json;
using Brivodex.AddIn.Core.Model.AnalysisProfile;
using OneOf;

namespace Brivodex.AddIn.Core.Framework.Api;
public class AnalysisProfileApi {
    private readonly IJsonConverter _jsonConverter;
    private readonly IHttpService _httpService;
    private readonly string _baseApi;

    public AnalysisProfileApi(IHttpService httpService, IAppSettings settings, IJsonConverter jsonConverter) {
        _httpService = httpService;
        _jsonConverter = jsonConverter;
        _baseApi = settings.BrivodexApiUrl;
    }

    public async Task<OneOf<UserAnalysisProfileInfo, JsonConversionFailed, SecurityTokenExpiredException>> GetAnalysisProfileInfo() {
        var uriBuilder = new UriBuilder(_baseApi).AddPathSegment("v4", "analysis-profile-info");
        var response = await _httpService.GetAsync(uriBuilder.Uri);
        // No other status is checked, so any non-401 response, error or not, has its body passed
        // straight to the converter.
        if (response.StatusCode == HttpStatusCode.Unauthorized) return new SecurityTokenExpiredException();
        var result = await response.Content.ReadAsStringAsync();
        return _jsonConverter.Deserialize<UserAnalysisProfileInfoDto>(result)
            .Match<OneOf<UserAnalysisProfileInfo, JsonConversionFailed, SecurityTokenExpiredException>>(
            analysisProfileInfoDto => analysisProfileInfoDto.ToModel(),
            jsonConversionFailed => jsonConversionFailed
        );
    }

}

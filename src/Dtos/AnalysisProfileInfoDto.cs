/*
 * Holds one profile's required id and name. ToModel passes them to AnalysisProfileInfo in
 * name-then-id order, the reverse of the field order here.
 */
using System.Text.Json.Serialization;
using Brivodex.AddIn.Core.Model.AnalysisProfile;

namespace Brivodex.AddIn.Core.Framework.Api.Dtos;

public class AnalysisProfileInfoDto
{
    [JsonRequired] public string ProfileId { get; set; }
    [JsonRequired] public string ProfileName { get; set; }
}

public static class AnalysisProfileInfoDtoExtensions
{
    public static AnalysisProfileInfo ToModel(this AnalysisProfileInfoDto dto)
    {
        return new AnalysisProfileInfo(dto.ProfileName, dto.ProfileId);
    }
}

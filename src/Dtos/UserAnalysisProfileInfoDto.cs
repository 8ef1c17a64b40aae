/*
 * Holds a user id and the required list of profiles. ToModel maps each profile through
 * AnalysisProfileInfoDto.ToModel into a new list, keeping their order, and passes it with the user
 * id to the model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Brivodex.AddIn.Core.Model.AnalysisProfile;

namespace Brivodex.AddIn.Core.Framework.Api.Dtos;

public class UserAnalysisProfileInfoDto
{
    [JsonRequired] public string UserId { get; set; }

    [JsonRequired] public List<AnalysisProfileInfoDto> Profiles { get; set; }
}

public static class UserAnalysisProfileInfoDtoExtensions
{
    public static UserAnalysisProfileInfo ToModel(this UserAnalysisProfileInfoDto dto)
    {
        return new UserAnalysisProfileInfo(dto.UserId,
            dto.Profiles.Select(infoDto => infoDto.ToModel()).ToList());
    }
}

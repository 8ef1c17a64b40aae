/*
 * A user's analysis profiles, read from the profile_id and profile_name JSON fields.
 */
using System.Collections.Generic;

namespace Brivodex.AddIn.Core.Model.AnalysisProfile;

public record AnalysisProfileInfo(string Name, string Id);

public record UserAnalysisProfileInfo(string UserId, List<AnalysisProfileInfo> Profiles);

/*
 * Holds an issue's name and preview URL, both defaulting to empty.
 */
namespace Brivodex.AddIn.Core.Framework.Api.Dtos; 

public class IssueDto {
    public string Name { get; set; } = "";
    public string PreviewUrl { get; set; } = "";
}

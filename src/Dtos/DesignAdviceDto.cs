/*
 * Holds design advice: the addressed issue names and a file URL.
 */
using System.Collections.Generic;

namespace Brivodex.AddIn.Core.Framework.Api.Dtos;

public class DesignAdviceDto {
    public List<string> AddressedIssues { get; } = new();
    public string FileUrl { get; set; }
}

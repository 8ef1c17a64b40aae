/*
 * Describes one optimization suggestion and maps it to the Suggestion model. ToModel copies the
 * total costs from the nested cost calculation, plus the saving, title and model id, while the
 * file URL stays in the DTO. The defaults avoid nulls when fields are absent.
 */
using System;
using Brivodex.AddIn.Core.Model.Analysis;

namespace Brivodex.AddIn.Core.Framework.Api.Dtos; 

public class SuggestionDto { 
    public SuggestionFilesDto Files { get; set; } = new();
    public SuggestionCostCalculationDto CostCalculation { get; set; } = new();
    public string CostSaving { get; set; } = "";
    public string Title { get; set; } = "";
    public int ModelId { get; set; }

    public Suggestion ToModel() {
        return new Suggestion {
            TotalCosts = CostCalculation.TotalCosts, 
            CostSaving = CostSaving,
            Title = Title,
            ModelId = ModelId,
        };
    }
}

public class SuggestionCostCalculationDto {
    public double TotalCosts { get; set; }
}

public class SuggestionFilesDto {
    public Uri FileUrl { get; set; }
}

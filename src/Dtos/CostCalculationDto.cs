/*
 * Mirrors the cost calculation part of an analysis result and turns it into a model: full
 * per-category costs when the status is Success, otherwise a result type with no figures. Missing
 * optional parts default to empty objects, zero totals and an empty currency string, so mapping
 * meets no null sub-object unless the JSON sets one to null.
 */
using System.Text.Json.Serialization;
using Brivodex.AddIn.Core.Framework.Json;
using Brivodex.AddIn.Core.Model.Analysis;

namespace Brivodex.AddIn.Core.Framework.Api.Dtos;

public class CostCalculationDto
{
    [JsonRequired]
    [JsonConverter(typeof(SnakeCaseJsonStringEnumConverter))]
    public CostCalculationStatus Status { get; set; }

    public string Currency { get; set; } = "";
    public MaterialCostsDto Material { get; set; } = new();
    public CostsDto Scrap { get; set; } = new();
    public CuttingCostsDto Cutting { get; set; } = new();
    public CostsDto Bending { get; set; } = new();
    public WeldingCostsDto Welding { get; set; } = new();
    public double TotalCosts { get; set; } = 0;

    public CostCalculation ToCostCalculation()
    {
        switch (Status)
        {
            case CostCalculationStatus.Success:
                return new SuccessfulCostCalculation
                {
                    Currency = Currency,
                    TotalCosts = TotalCosts,
                    Material = Material.ToCosts(),
                    Scrap = Scrap.ToCosts(),
                    Cutting = Cutting.ToCosts(),
                    Bending = Bending.ToCosts(),
                    Welding = Welding.ToCosts()
                };
            case CostCalculationStatus.Nonsufficient:
            // Nonsufficient and any unlisted status share this branch, so no cost figures leave
            // the DTO.
            default:
                return new ObfuscatedCostCalculation();
        }
    }
}

public class CostsDto
{
    [JsonRequired] public double TotalCosts { get; set; }
    [JsonRequired] public double PreparationCosts { get; set; }
    [JsonRequired] public double ProcessingCosts { get; set; }
    
    /// <summary>
    /// Copies only the three shared totals, so PricePerMetricTon and FeedRate from the derived DTOs
    /// are not carried over.
    /// </summary>
    public Costs ToCosts()
    {
        return new Costs
        {
            TotalCosts = TotalCosts,
            PreparationCosts = PreparationCosts,
            ProcessingCosts = ProcessingCosts
        };
    }
}

public class MaterialCostsDto : CostsDto
{
    [JsonRequired]
    public decimal PricePerMetricTon { get; set; }
}

public class CuttingCostsDto : CostsDto
{
    [JsonRequired]
    public decimal FeedRate { get; set; }
}

public class WeldingCostsDto : CostsDto
{
    [JsonRequired]
    public decimal FeedRate { get; set; }
}

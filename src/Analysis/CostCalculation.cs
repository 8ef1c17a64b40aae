namespace Brivodex.AddIn.Core.Model.Analysis;

public abstract class CostCalculation { }

public class SuccessfulCostCalculation : CostCalculation {
    public string Currency { get; set; }
    public double TotalCosts { get; set; }
    public Costs Material { get; set; }
    public Costs Scrap { get; set; }
    public Costs Cutting { get; set; }
    public Costs Bending { get; set; }
    public Costs Welding { get; set; }
}

/// <summary>
/// The service withholds the figures, so there is nothing to show.
/// </summary>
public class ObfuscatedCostCalculation : CostCalculation { }

public class Costs {
    public double TotalCosts { get; set; }
    public double PreparationCosts { get; set; }
    public double ProcessingCosts { get; set; }
}

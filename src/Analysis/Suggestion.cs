/*
 * One optimization suggestion. CostSaving stays as text, such as "15%".
 */
namespace Brivodex.AddIn.Core.Model.Analysis;

public class Suggestion {
    public double TotalCosts { get; set; }
    public string CostSaving { get; set; }
    public string Title { get; set; }
    public int ModelId { get; set; }
}

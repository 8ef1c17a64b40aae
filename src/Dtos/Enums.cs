/*
 * Values parsed from lowercase snake_case strings such as pending or cost_calculation. Undefined
 * comes first, so it is the default optimization state.
 */
namespace Brivodex.AddIn.Core.Framework.Api.Dtos;

public enum ResultState { Pending, Finished, Failed }

public enum ResultType { Issues, CostCalculation }

public enum OptimizationResultState { Undefined, Pending, Finished, Failed }

public enum CostCalculationStatus { Success, Nonsufficient }

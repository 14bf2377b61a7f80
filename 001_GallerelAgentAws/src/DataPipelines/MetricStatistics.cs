namespace Gallerel.Agent.Aws.DataPipelines;

/// <summary>
/// CloudWatch metric statistics used by several resource types.
/// </summary>
public static class MetricStatistics
{
    /// <summary>
    /// The sum of the data points in the period.
    /// </summary>
    public const string Sum = "Sum";

    /// <summary>
    /// The highest value observed in the period.
    /// </summary>
    public const string Maximum = "Maximum";
}

/*
 * Holds one state machine's execution counts for the evaluation period alongside its resolved
 * thresholds, so the processor can rate it without consulting settings.
 */
namespace Gallerel.Agent.Aws.DataPipelines.StepFunctions.Monitoring.Models;

/// <summary>
/// State-machine half of the Step Functions batch, including the configured thresholds needed
/// for the stateless health evaluation.
/// </summary>
public class StateMachineData : AwsResourceData
{
    /// <summary>
    /// The four counts are CloudWatch sums set by the collector and may be null; the processor
    /// treats null failed and timed-out counts as 0.
    /// </summary>
    public double? ExecutionsFailed { get; set; }

    public double? ExecutionsTimedOut { get; set; }

    public double? ExecutionsAborted { get; set; }

    public double? ExecutionsThrottled { get; set; }

    /// <summary>Error threshold applied to (ExecutionsFailed + ExecutionsTimedOut).</summary>
    public int FailedExecutionsError { get; set; }

    /// <summary>Warning threshold applied to ExecutionsAborted.</summary>
    public int AbortedExecutionsWarning { get; set; }

    /// <summary>Warning threshold applied to ExecutionsThrottled.</summary>
    public int ThrottledExecutionsWarning { get; set; }
}

/*
 * Two view models for Lambda functions share LambdaInvocationRow. The trigger action lists recent
 * invocations next to its payload limit, and the history action adds metric totals, per-period
 * buckets and datapoints over a window of Hours. Each Has flag comes only from a list count.
 */
namespace Gallerel.Agent.Aws.Models.Actions;

/// <summary>
/// Invoking a function takes a JSON payload, so the action carries the payload
/// limit and a list of recent invocations (payload and response).
/// </summary>
public sealed class LambdaTriggerViewModel : AwsActionViewModel
{
    public int MaxPayloadBytes { get; set; }
    public int MaxRememberedInvocations { get; set; }
    public List<LambdaInvocationRow> Invocations { get; set; } = [];
    public bool HasInvocations => Invocations.Count > 0;
}

/// <summary>
/// HasLogTail is a stored flag and is not computed from LogTail, so whoever builds the row must
/// keep the two in step.
/// </summary>
public sealed record LambdaInvocationRow(
    string Triggered,
    string Status,
    bool Succeeded,
    long DurationMilliseconds,
    string RequestId,
    string Payload,
    string Response,
    string LogTail,
    bool HasLogTail);

/// <summary>
/// CloudWatch metrics for one function, totalled over a window, with a per-period
/// breakdown.
/// </summary>
public sealed class LambdaHistoryViewModel : AwsActionViewModel
{
    /// <summary>Window the totals cover.</summary>
    public int Hours { get; set; }

    /// <summary>Aggregation period of the per-period breakdown, in minutes.</summary>
    public int PeriodMinutes { get; set; }

    /// <summary>Sums over the whole window.</summary>
    public string TotalInvocations { get; set; } = "0";
    /// <summary>
    /// The totals are strings that start as "0", so a window with no data still shows zero rather
    /// than a blank.
    /// </summary>
    public string TotalErrors { get; set; } = "0";
    public string TotalThrottles { get; set; } = "0";

    public List<LambdaInvocationRow> Invocations { get; set; } = [];
    public List<LambdaHistoryPeriod> Periods { get; set; } = [];
    public List<LambdaHistoryRow> Datapoints { get; set; } = [];

    /// <summary>
    /// No flag reports whether Periods is empty, and HasDatapoints checks only Datapoints.
    /// </summary>
    public bool HasInvocations => Invocations.Count > 0;
    public bool HasDatapoints => Datapoints.Count > 0;
}

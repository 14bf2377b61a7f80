/*
 * Carries one alarm from collector to processor: the raw state and reason, whether its actions are
 * off, and the already resolved insufficient-data policy, alongside the shared identity fields.
 */
namespace Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring.Models;

/// <summary>
/// Control messages fill only the identity fields, so these keep their empty defaults there.
/// </summary>
public class CloudWatchAlarmData : AwsResourceData
{
    /// <summary>
    /// Alarm state value: OK, ALARM or INSUFFICIENT_DATA.
    /// </summary>
    public string StateValue { get; set; } = string.Empty;

    /// <summary>
    /// Human-readable reason for the current state.
    /// </summary>
    public string StateReason { get; set; } = string.Empty;

    /// <summary>
    /// True when the alarm's actions are disabled (actions off in AWS), so the alarm does not notify or run its actions.
    /// </summary>
    public bool IsDisabled { get; set; }

    /// <summary>
    /// Resolved insufficient-data policy: Ok, Error, or any other value for a warning.
    /// </summary>
    public string InsufficientDataStatus { get; set; } = string.Empty;
}

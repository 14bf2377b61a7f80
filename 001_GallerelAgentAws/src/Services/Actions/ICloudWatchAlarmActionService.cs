/*
 * Alarm operations that an operator can trigger. The details and history views return untyped view
 * models. Switching the alarm's actions on or off reports an AwsActionResult.
 */
using Gallerel.Agent.Aws.Models.Actions;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Handles on demand tool invocations for CloudWatch alarms.
/// </summary>
public interface ICloudWatchAlarmActionService
{
    Task<object?> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>
    /// page selects which page of the alarm history is returned.
    /// </summary>
    Task<object?> GetHistoryViewModelAsync(string resourceName, string applicationName, int page, CancellationToken cancellationToken = default);

    Task<AwsActionResult> EnableAlarmActionsAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    Task<AwsActionResult> DisableAlarmActionsAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
}

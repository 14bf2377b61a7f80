/*
 * Topic operations: details, threshold editing, a subscriptions view, and publishing. The publish
 * view comes first, then PublishAsync sends the operator's SnsPublishInput and reports the outcome
 * as an AwsActionResult.
 */
using Gallerel.Agent.Aws.Models.Actions;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Handles on demand tool invocations for SNS topics.
/// </summary>
public interface ISnsTopicActionService
{
    Task<object?> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    Task<object?> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    Task<AwsActionResult> EditThresholdsAsync(string resourceName, string applicationName, IReadOnlyDictionary<string, string?> values, string? description, bool reset, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns an untyped view model listing the topic's subscriptions.
    /// </summary>
    Task<object?> GetSubscriptionsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    Task<object?> GetPublishViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    Task<AwsActionResult> PublishAsync(string resourceName, string applicationName, SnsPublishInput input, CancellationToken cancellationToken = default);
}

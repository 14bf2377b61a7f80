/*
 * Rule operations: a details view, an edit view and its submit, and switching the rule on or off.
 * Views return untyped models and changes return an AwsActionResult.
 */
using Gallerel.Agent.Aws.Models.Actions;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Handles on demand tool invocations for EventBridge rules.
/// </summary>
public interface IEventBridgeRuleActionService
{
    Task<object?> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    Task<object?> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the submitted form as raw, possibly null strings keyed by field, plus an optional
    /// description and a reset flag. The queue, topic and function services repeat this same
    /// signature.
    /// </summary>
    Task<AwsActionResult> EditThresholdsAsync(string resourceName, string applicationName, IReadOnlyDictionary<string, string?> values, string? description, bool reset, CancellationToken cancellationToken = default);

    Task<AwsActionResult> EnableAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    Task<AwsActionResult> DisableAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
}

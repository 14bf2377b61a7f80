/*
 * Function operations: details, threshold editing, history, and manual invocation. The trigger
 * view comes first, then InvokeAsync sends the optional payload text and reports the outcome as an
 * AwsActionResult.
 */
using Gallerel.Agent.Aws.Models.Actions;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Handles on demand tool invocations for Lambda functions.
/// </summary>
public interface ILambdaFunctionActionService
{
    Task<object?> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    Task<object?> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>
    /// This history is bounded by a number of hours, unlike the paged alarm history.
    /// </summary>
    Task<object?> GetHistoryViewModelAsync(string resourceName, string applicationName, int hours, CancellationToken cancellationToken = default);

    Task<AwsActionResult> EditThresholdsAsync(string resourceName, string applicationName, IReadOnlyDictionary<string, string?> values, string? description, bool reset, CancellationToken cancellationToken = default);

    Task<object?> GetTriggerViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>
    /// payload is nullable, so a function can be invoked without one.
    /// </summary>
    Task<AwsActionResult> InvokeAsync(string resourceName, string applicationName, string? payload, CancellationToken cancellationToken = default);
}

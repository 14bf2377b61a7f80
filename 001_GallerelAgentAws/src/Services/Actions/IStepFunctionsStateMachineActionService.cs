using Gallerel.Agent.Aws.Models.Actions;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Action service providing the Step Functions state machine view, edit, and execution
/// operations (stop, redrive, start with same input).
/// </summary>
public interface IStepFunctionsStateMachineActionService
{
    /// <summary>Returns the details projection (statistics and executions).</summary>
    Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>Returns the edit-form view model (configured thresholds).</summary>
    Task<object> GetEditViewModelAsync(string resourceName, string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>Returns the paginated execution-history projection.</summary>
    Task<object> GetHistoryViewModelAsync(string resourceName, string applicationName, int page, string status,
        CancellationToken cancellationToken = default);

    /// <summary>Applies the submitted edit-form values as threshold overrides.</summary>
    Task<AwsActionResult> EditThresholdsAsync(string resourceName, string applicationName,
        IReadOnlyDictionary<string, string> values, string? description, bool reset,
        CancellationToken cancellationToken = default);

    /// <summary>Stops a running execution.</summary>
    Task<AwsActionResult> StopExecutionAsync(string resourceName, string applicationName, string executionArn,
        CancellationToken cancellationToken = default);

    /// <summary>Redrives a failed execution.</summary>
    Task<AwsActionResult> RedriveExecutionAsync(string resourceName, string applicationName, string executionArn,
        CancellationToken cancellationToken = default);

    /// <summary>Starts a new execution with the same input as the given execution.</summary>
    Task<AwsActionResult> StartExecutionWithSameInputAsync(string resourceName, string applicationName, string executionArn,
        CancellationToken cancellationToken = default);
}

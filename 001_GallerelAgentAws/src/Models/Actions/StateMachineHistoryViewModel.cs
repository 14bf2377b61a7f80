namespace Gallerel.Agent.Aws.Models.Actions;

using System.Collections.Generic;

/// <summary>
/// Represents a paginated list of executed runs of a Step Functions state machine.
/// </summary>
public sealed class StateMachineHistoryViewModel : AwsActionViewModel
{
    /// <summary>
    /// Gets or sets the current page number, starting at 1.
    /// </summary>
    public int Page { get; set; } = 1;

    /// <summary>
    /// Gets or sets the execution status filter for history listing.
    /// </summary>
    public string StatusFilter { get; set; } = string.Empty;

    /// <summary>
    /// Gets the execution status filters available for history listing.
    /// </summary>
    public List<StateMachineStatusFilter> StatusFilters { get; set; } = [];

    /// <summary>
    /// Gets or sets the executions shown on the current page.
    /// </summary>
    public List<StateMachineExecutionRow> Executions { get; set; } = [];

    /// <summary>
    /// Gets a value indicating whether the current page contains executions.
    /// </summary>
    public bool HasExecutions => Executions.Count > 0;

    /// <summary>
    /// Gets or sets pagination information for the history.
    /// </summary>
    public object Pagination { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of executions that are listed and paged through.
    /// </summary>
    public int MaxListedExecutions { get; set; }
}

/// <summary>
/// Represents one execution status filter.
/// </summary>
public sealed record StateMachineStatusFilter(
    string Value,
    string DisplayName,
    string ActiveClass);

/// <summary>
/// Represents one execution in the state machine history.
/// </summary>
public sealed class StateMachineExecutionRow
{
    /// <summary>
    /// Gets the name of the execution run.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the ARN of the execution run.
    /// </summary>
    public required string ExecutionArn { get; init; }

    /// <summary>
    /// Gets the status reported by AWS, for example SUCCEEDED.
    /// </summary>
    public required string Status { get; init; }

    /// <summary>
    /// Gets the CSS class used to highlight the status cell.
    /// </summary>
    public required string StatusClass { get; init; }

    /// <summary>
    /// Gets the timestamp when the execution started.
    /// </summary>
    public required string Started { get; init; }

    /// <summary>
    /// Gets the timestamp when the execution stopped.
    /// </summary>
    public required string Stopped { get; init; }

    /// <summary>
    /// Gets the AWS Console URL of the execution.
    /// </summary>
    public required string LinkToAwsConsole { get; init; }

    /// <summary>
    /// Gets a value indicating whether the Stop button can be shown. Only a running
    /// execution can be stopped.
    /// </summary>
    public bool CanStop { get; init; }

    /// <summary>
    /// Gets a value indicating whether the Redrive button can be shown. AWS only redrives
    /// executions that failed, timed out, or were aborted.
    /// </summary>
    public bool CanRedrive { get; init; }
}

namespace Gallerel.Agent.Aws.Settings.StepFunctions;

using System.Collections.Generic;

using Gallerel.Agent.Aws.Settings.Base;

/// <summary>
/// Defines account-wide thresholds for Step Functions state machines.
/// </summary>
public class StepFunctionsConfiguration : ServiceConfigurationBase
{
    /// <summary>
    /// Gets or sets the threshold for failed and timed out executions.
    /// </summary>
    public int FailedExecutionsError { get; set; } = 1;

    /// <summary>
    /// Gets or sets the threshold for aborted executions.
    /// </summary>
    public int AbortedExecutionsWarning { get; set; } = 1;

    /// <summary>
    /// Gets or sets the threshold for throttled executions.
    /// </summary>
    public int ThrottledExecutionsWarning { get; set; } = 1;

    /// <summary>
    /// Gets or sets account-specific state machine settings.
    /// </summary>
    public List<SpecificStateMachine> SpecificStateMachines { get; set; } = [];
}

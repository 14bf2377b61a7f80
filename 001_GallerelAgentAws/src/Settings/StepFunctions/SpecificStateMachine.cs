namespace Gallerel.Agent.Aws.Settings.StepFunctions;

using Gallerel.Agent.Aws.Settings.Base;

/// <summary>
/// Defines configured state machine settings for one region.
/// </summary>
public class SpecificStateMachine : SpecificResourceSettings
{
    /// <summary>
    /// Gets or sets a state machine-specific threshold.
    /// </summary>
    public int? FailedExecutionsError { get; set; }

    /// <summary>
    /// Gets or sets a state machine-specific threshold.
    /// </summary>
    public int? AbortedExecutionsWarning { get; set; }

    /// <summary>
    /// Gets or sets a state machine-specific threshold.
    /// </summary>
    public int? ThrottledExecutionsWarning { get; set; }
}

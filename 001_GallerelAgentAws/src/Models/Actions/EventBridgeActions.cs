/*
 * Holds a rule's pattern, schedule and targets for display. The Has flags treat empty or
 * whitespace-only strings as absent, so a rule can show a pattern, a schedule, both or neither.
 */
namespace Gallerel.Agent.Aws.Models.Actions;

/// <summary>
/// A rule's definition and where it sends matches: the event pattern, the
/// schedule expression and the targets.
/// </summary>
public sealed class EventBridgeRuleDetailsViewModel : AwsActionViewModel
{
    public string EventPattern { get; set; } = string.Empty;
    public string ScheduleExpression { get; set; } = string.Empty;
    public List<EventBridgeTargetRow> Targets { get; set; } = [];

    public bool HasEventPattern => !string.IsNullOrWhiteSpace(EventPattern);
    public bool HasSchedule => !string.IsNullOrWhiteSpace(ScheduleExpression);
    public bool HasTargets => Targets.Count > 0;
}

public sealed record EventBridgeTargetRow(
    string Id,
    string Arn,
    string DeadLetterQueue);

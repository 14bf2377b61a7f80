/*
 * EventBridge thresholds, each defaulting to 1: an error for failed invocations and warnings for
 * throttled rules and for invocations sent to a dead-letter queue, each with a nullable per-rule
 * override.
 */
using Gallerel.Agent.Aws.Settings.Base;

namespace Gallerel.Agent.Aws.Settings.EventBridge;

public class EventBridgeConfiguration : ServiceConfigurationBase
{
	public int FailedInvocationsError { get; set; } = 1;

	public int ThrottledRulesWarning { get; set; } = 1;

	public int InvocationsSentToDlqWarning { get; set; } = 1;

	public List<SpecificEventBridgeRule> SpecificRules { get; set; } = [];
}

public class SpecificEventBridgeRule : SpecificResourceSettings
{
	public int? FailedInvocationsError { get; set; }

	public int? ThrottledRulesWarning { get; set; }

	public int? InvocationsSentToDlqWarning { get; set; }
}

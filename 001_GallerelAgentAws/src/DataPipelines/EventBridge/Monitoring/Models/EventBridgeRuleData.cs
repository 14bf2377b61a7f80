/*
 * Holds one rule's state, its nullable metric sums for the evaluation period, and the thresholds
 * the collector resolved from the specific-rule or account settings.
 */
namespace Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring.Models;

public class EventBridgeRuleData : AwsResourceData
{
	public double? FailedInvocations { get; set; }

	public double? ThrottledRules { get; set; }

	public double? InvocationsSentToDlq { get; set; }

	public int FailedInvocationsError { get; set; }

	public int ThrottledRulesWarning { get; set; }

	public int InvocationsSentToDlqWarning { get; set; }

	public string State { get; set; } = string.Empty;
}

/*
 * Evaluates one EventBridge rule snapshot into a Resource with errors and warnings, which are
 * passed to ApplyFindings. A rule that is not enabled is reported even for control messages. A
 * control message returns early only when its rule is enabled, so a disabled rule's control
 * message also runs the metric checks.
 */
using Microsoft.Extensions.Logging;

using Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring.Models;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Agent.Aws.Models;

namespace Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring.Processors;

public class EventBridgeRuleMonitorDataProcessor(ILogger<EventBridgeRuleMonitorDataProcessor> logger) : AwsMonitorDataProcessorBase<EventBridgeRuleData>(logger)
{
	public override SourceType HandledType => SourceType.MonitoringEventBridgeRule;
	protected override int CategoryId => ResourceCategoryIds.EVENTBRIDGERULE;
	protected override string CategoryName => "EventBridge Rule";

	protected override AwsMonitoringUnionTypeBase<EventBridgeRuleData> GetPayload(MonitorUnionType message) => message.EventBridgeMonitoringType;

	/// <summary>Gets a value indicating whether the rule's state is an enabled state.</summary>
	public static bool IsEnabledState(string state) => state.StartsWith("ENABLED", StringComparison.OrdinalIgnoreCase);

	public override Resource Evaluate(EventBridgeRuleData data)
	{
		var resource = CreateResource(data, out var isControlMessage);
		List<string> errors = [];
		List<string> warnings = [];

		// A rule that is not enabled is reported as an error, also for control messages.
		if (!IsEnabledState(data.State))
		{
			// An empty state is shown as "unknown" in the message.
			errors.Add($"The rule is not enabled (state {(string.IsNullOrEmpty(data.State) ? "unknown" : data.State)})");
		}
		else if (isControlMessage)
		{
			return resource;
		}

		// Failed invocations have only an Error threshold; throttling and dead-letter counts have
		// only Warning thresholds.
		if (Reached(data.FailedInvocations, data.FailedInvocationsError))
		{
			errors.Add($"{data.FailedInvocations} invocation(s) failed, which reaches the Error threshold of {data.FailedInvocationsError}");
		}

		if (Reached(data.ThrottledRules, data.ThrottledRulesWarning))
		{
			warnings.Add($"The rule was throttled {data.ThrottledRules} time(s), which reaches the Warning threshold of {data.ThrottledRulesWarning}");
		}

		if (Reached(data.InvocationsSentToDlq, data.InvocationsSentToDlqWarning))
		{
			warnings.Add($"{data.InvocationsSentToDlq} invocation(s) were sent to a dead-letter queue, which reaches the Warning threshold of {data.InvocationsSentToDlqWarning}");
		}

		return ApplyFindings(resource, errors, warnings);
	}
}

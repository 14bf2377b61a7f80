/*
 * Evaluates one collected Lambda function snapshot into a Resource with error and warning texts.
 * The base CreateResource builds the resource, and control messages return from there with no
 * findings. Otherwise the state and the last update status are checked, then the metric sums
 * against their thresholds, and the longest run as a share of the configured timeout. The
 * collected lists go to ApplyFindings, which produces the result.
 */
using System.Globalization;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring.Models;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Agent.Aws.Models;

namespace Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring.Processors;

public class LambdaFunctionMonitorDataProcessor(ILogger<LambdaFunctionMonitorDataProcessor> logger) : AwsMonitorDataProcessorBase<LambdaFunctionData>(logger)
{
	public override SourceType HandledType => SourceType.MonitoringLambdaFunction;
	protected override int CategoryId => ResourceCategoryIds.LAMBDAFUNCTION;
	protected override string CategoryName => "Lambda Function";

	protected override AwsMonitoringUnionTypeBase<LambdaFunctionData> GetPayload(MonitorUnionType message) => message.LambdaMonitoringType;

	public override Resource Evaluate(LambdaFunctionData data)
	{
		var resource = CreateResource(data, out var isControlMessage);
		if (isControlMessage)
		{
			return resource;
		}

		List<string> errors = [];
		List<string> warnings = [];

		// Both comparisons ignore case, and only "Failed" and "Inactive" count as errors; any
		// other state, including an empty one, adds nothing.
		if (string.Equals(data.State, "Failed", StringComparison.OrdinalIgnoreCase)
			|| string.Equals(data.State, "Inactive", StringComparison.OrdinalIgnoreCase))
		{
			errors.Add($"The function is in state {data.State}{FormatReason(data.StateReason)}");
		}

		if (string.Equals(data.LastUpdateStatus, "Failed", StringComparison.OrdinalIgnoreCase))
		{
			errors.Add($"The last update of the function failed{FormatReason(data.LastUpdateStatusReason)}");
		}

		// A missing invocation count shows as 0 in the messages only; the checks never read this
		// value.
		var invocations = data.Invocations ?? 0;

		// The Error threshold is tested first, and the else-if means a count that reaches both
		// thresholds yields one error and no extra warning.
		if (Reached(data.Errors, data.ErrorsError))
		{
			errors.Add($"{data.Errors} error(s) in {invocations} invocation(s), which reaches the Error threshold of {data.ErrorsError}");
		}
		else if (Reached(data.Errors, data.ErrorsWarning))
		{
			warnings.Add($"{data.Errors} error(s) in {invocations} invocation(s), which reaches the Warning threshold of {data.ErrorsWarning}");
		}

		if (Reached(data.Throttles, data.ThrottlesWarning))
		{
			warnings.Add($"{data.Throttles} invocation(s) were throttled, which reaches the Warning threshold of {data.ThrottlesWarning}");
		}

		if (Reached(data.DeadLetterErrors, data.DeadLetterErrorsWarning))
		{
			warnings.Add($"{data.DeadLetterErrors} event(s) could not be delivered to the dead-letter queue, which reaches the Warning threshold of {data.DeadLetterErrorsWarning}");
		}

		// Duration is only evaluated when the function has a configured timeout to evaluate against.
		if (data.TimeoutSeconds > 0 && data.MaxDurationMilliseconds is { } maxDuration)
		{
			// The 1000d keeps the division in floating point. For example, a longest run of 4500
			// ms with a 5 s timeout gives 4500 / 5000 * 100 = 90, and that value is compared with
			// DurationWarningPercentOfTimeout.
			var percentOfTimeout = maxDuration / (data.TimeoutSeconds * 1000d) * 100d;
			if (Reached(percentOfTimeout, data.DurationWarningPercentOfTimeout))
			{
				warnings.Add($"The longest run took {maxDuration.ToString("0", CultureInfo.InvariantCulture)} ms, {percentOfTimeout.ToString("0", CultureInfo.InvariantCulture)}% of the {data.TimeoutSeconds} second timeout, which reaches the Warning threshold of {data.DurationWarningPercentOfTimeout}%");
			}
		}

		return ApplyFindings(resource, errors, warnings);
	}

	/// <summary>
	/// Null or whitespace gives an empty string, so the message ends cleanly; any other reason is
	/// appended as ": reason".
	/// </summary>
	private static string FormatReason(string reason) => string.IsNullOrWhiteSpace(reason) ? string.Empty : $": {reason}";
}

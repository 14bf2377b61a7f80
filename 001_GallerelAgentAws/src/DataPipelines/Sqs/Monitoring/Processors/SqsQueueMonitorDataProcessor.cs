/*
 * Rates regular queues on visible message count and on the age of the oldest message, each with an
 * error and a warning threshold. An age finding can add to a count finding, and the most severe
 * one decides the status.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.Models;
using Gallerel.Agent.Aws.Models;

namespace Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.Processors;

/// <summary>
/// Processor class for AWS SQS Queue monitoring.
/// </summary>
public class SqsQueueMonitorDataProcessor : AwsMonitorDataProcessorBase<SqsQueueData>
{
	public SqsQueueMonitorDataProcessor(ILogger<SqsQueueMonitorDataProcessor> logger)
		: base(logger)
	{
	}

	public override SourceType HandledType { get { return SourceType.MonitoringSqsQueue; } }

	protected override int CategoryId => ResourceCategoryIds.SQSQUEUE;

	protected override string CategoryName { get { return "SQS Queue"; } }

	protected override AwsMonitoringUnionTypeBase<SqsQueueData>? GetPayload(MonitorUnionType message)
	{
		return message.SqsMonitoringType;
	}

	public override Resource Evaluate(SqsQueueData data)
	{
		var resource = CreateResource(data, out var isUnavailable);

		if (isUnavailable)
		{
			return resource;
		}

		var errors = new List<string>();
		var warnings = new List<string>();

		if (Reached(data.MessageCount, data.MessageCountError))
		{
			errors.Add($"The queue holds {data.MessageCount} message(s), which reaches the Error threshold of {data.MessageCountError}");
		}
		else if (Reached(data.MessageCount, data.MessageCountWarning))
		{
			warnings.Add($"The queue holds {data.MessageCount} message(s), which reaches the Warning threshold of {data.MessageCountWarning}");
		}

		// An empty queue has no oldest message, whatever the metric still reports.
		var oldestMessageAgeSeconds = data.MessagesOnQueue == 0 ? null : data.OldestMessageAgeSeconds;
		// Rounded to whole seconds for the message text, so 299.6 prints as 300; a null age stays
		// null and reaches no threshold.
		var oldestMessageAge = oldestMessageAgeSeconds?.ToString("0", CultureInfo.InvariantCulture);

		// When MessagesOnQueue is null the metric value is still used; only a confirmed zero
		// clears it. Example: age 900 with error threshold 600 gives an error even when the count
		// is below its thresholds.
		if (Reached(oldestMessageAgeSeconds, data.OldestMessageAgeErrorSeconds))
		{
			errors.Add($"The oldest message has waited {oldestMessageAge} second(s), which reaches the Error threshold of {data.OldestMessageAgeErrorSeconds}");
		}
		else if (Reached(oldestMessageAgeSeconds, data.OldestMessageAgeWarningSeconds))
		{
			warnings.Add($"The oldest message has waited {oldestMessageAge} second(s), which reaches the Warning threshold of {data.OldestMessageAgeWarningSeconds}");
		}

		// A count error with an age warning yields Error carrying both texts.
		return ApplyFindings(resource, errors, warnings);
	}
}

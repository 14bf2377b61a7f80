/*
 * Rates dead-letter queues on their visible message count alone: queues with an unavailable reason
 * stay Unknown, and the others become Error, Warning or Normal.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.Models;
using Gallerel.Agent.Aws.Models;

namespace Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.Processors;

/// <summary>
/// Processor class for AWS SQS Dead-Letter Queue monitoring.
/// </summary>
public class SqsDeadLetterQueueMonitorDataProcessor : AwsMonitorDataProcessorBase<SqsQueueData>
{
	public SqsDeadLetterQueueMonitorDataProcessor(ILogger<SqsDeadLetterQueueMonitorDataProcessor> logger)
		: base(logger)
	{
	}

	public override SourceType HandledType { get { return SourceType.MonitoringSqsDeadLetterQueue; } }

	protected override int CategoryId => ResourceCategoryIds.SQSDEADLETTERQUEUE;

	protected override string CategoryName { get { return "SQS Dead-Letter Queue"; } }

	protected override AwsMonitoringUnionTypeBase<SqsQueueData>? GetPayload(MonitorUnionType message)
	{
		return message.SqsMonitoringType;
	}

	public override Resource Evaluate(SqsQueueData data)
	{
		var resource = CreateResource(data, out var isUnavailable);

		// An unavailable queue is returned as Unknown without checking thresholds.
		if (isUnavailable)
		{
			return resource;
		}

		var errors = new List<string>();
		var warnings = new List<string>();

		// Error is checked first and the warning only when it is not reached, so one count gives
		// at most one finding. Example: 12 messages with warning 1 and error 10 give only the
		// error text.
		if (Reached(data.MessageCount, data.MessageCountError))
		{
			errors.Add($"The dead-letter queue holds {data.MessageCount} message(s), which reaches the Error threshold of {data.MessageCountError}");
		}
		else if (Reached(data.MessageCount, data.MessageCountWarning))
		{
			warnings.Add($"The dead-letter queue holds {data.MessageCount} message(s), which reaches the Warning threshold of {data.MessageCountWarning}");
		}

		return ApplyFindings(resource, errors, warnings);
	}
}

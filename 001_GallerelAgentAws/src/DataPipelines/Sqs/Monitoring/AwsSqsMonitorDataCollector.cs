/*
 * Lists every SQS queue in one account and region, reads its counts and redrive target, and writes
 * each monitored queue as one message on the monitoring channel. Queues are gathered as snapshots
 * first, then marked as dead-letter queues and filtered by the exclude list. Only the regular
 * queues get an oldest-message-age metric from CloudWatch. Thresholds come from a matching
 * per-queue setting or the account defaults.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.Sqs;
using Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.Models;

namespace Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring;

/// <summary>
/// Collects SQS queue metrics per configured account and region and writes them to two heartbeat streams: one
/// for regular queues and one for dead-letter queues.
/// </summary>
/// <remarks>
/// A queue is judged a dead-letter queue when another queue's redrive policy points at its ARN. A queue whose
/// attributes cannot be read is still reported, with the reason it could not be evaluated.
/// </remarks>
public class AwsSqsMonitorDataCollector : AwsMonitorDataCollectorBase
{
	public const string MetricNamespace = "AWS/SQS";
	public const string OldestMessageAgeMetric = "ApproximateAgeOfOldestMessage";

	/// <summary>
	/// Requested for every queue: the three counts that make up MessagesOnQueue, the ARN used to
	/// recognise dead-letter targets, and the redrive policy that names a queue's target.
	/// </summary>
	private static readonly List<string> QueueAttributeNames =
	[
		"ApproximateNumberOfMessages",
		"ApproximateNumberOfMessagesNotVisible",
		"ApproximateNumberOfMessagesDelayed",
		"QueueArn",
		"RedrivePolicy"
	];

	protected override IReadOnlyList<SourceType> SourceTypes { get; } = [SourceType.MonitoringSqsQueue, SourceType.MonitoringSqsDeadLetterQueue];
	public AwsSqsMonitorDataCollector(ILogger<AwsSqsMonitorDataCollector> logger, IOptions<AgentSettingsModel> options, IAwsClientFactory clientFactory, IAwsActionCacheInvalidator? actionCacheInvalidator = null)
		: base(logger, options, clientFactory, actionCacheInvalidator)
	{
	}

	protected override string FamilyName { get { return "SQS"; } }

	protected override string CacheFamily { get { return "sqs"; } }

	protected override bool IsEnabledFor(AccountSettings account)
	{
		return account.Sqs is { Enabled: true };
	}

	protected override async Task CollectRegionAsync(AccountSettings account, string region, System.Threading.Channels.ChannelWriter<MonitorUnionType> writer, CollectionCycle cycle, CancellationToken stoppingToken)
	{
		var config = account.Sqs!;
		var sqs = ClientFactory.GetSqsClient(account, region);

		var queueUrls = new List<string>();
		string? token = null;

		// Paging continues until no next token is returned, so every queue in the region is listed
		// before any attributes are read.
		do
		{
			var page = await sqs.ListQueuesAsync(new Amazon.SQS.Model.ListQueuesRequest { MaxResults = 1000, NextToken = token }, stoppingToken);
			queueUrls.AddRange(page.QueueUrls ?? []);
			token = page.NextToken;
		} while (!string.IsNullOrEmpty(token));

		var queues = new List<QueueSnapshot>();

		foreach (var url in queueUrls)
		{
			stoppingToken.ThrowIfCancellationRequested();

			var queue = new QueueSnapshot(AgentHelper.LastSegment(url, '/'));

			try
			{
				var response = await sqs.GetQueueAttributesAsync(new Amazon.SQS.Model.GetQueueAttributesRequest { QueueUrl = url, AttributeNames = QueueAttributeNames }, stoppingToken);
				var attributes = response.Attributes ?? [];

				queue.Arn = attributes.GetValueOrDefault("QueueArn");
				queue.DeadLetterTargetArn = AgentHelper.ParseDataField(attributes.GetValueOrDefault("RedrivePolicy"), "deadLetterTargetArn");

				// Counts are set only when the visible count parses; a missing not-visible or
				// delayed count then adds 0. Example: 5 visible, 2 not visible and 1 delayed give
				// MessageCount 5 and MessagesOnQueue 8.
				if (long.TryParse(attributes.GetValueOrDefault("ApproximateNumberOfMessages"), out var visible))
				{
					queue.MessageCount = visible;
					_ = long.TryParse(attributes.GetValueOrDefault("ApproximateNumberOfMessagesNotVisible"), out var notVisible);
					_ = long.TryParse(attributes.GetValueOrDefault("ApproximateNumberOfMessagesDelayed"), out var delayed);

					queue.MessagesOnQueue = visible + notVisible + delayed;
				}
			}
			catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
			{
				// Only cancellation of the stopping token escapes. Any other failure is recorded
				// on the snapshot and the queue is still reported, as Unknown, with that text.
				throw;
			}
			catch (Exception ex)
			{
				queue.Error = "The queue attributes could not be read: " + ex.Message;
				Logger.LogWarning(ex, "Could not read the attributes of SQS queue '{Queue}' in region '{Region}'", queue.Name, region);
			}

			queues.Add(queue);
		}

		// A queue is a dead-letter queue when another queue's redrive policy points at it. The name pattern may also
		// mark a dead-letter queue.
		var deadLetterTargets = queues.Select(q => q.DeadLetterTargetArn).Where(arn => !string.IsNullOrEmpty(arn)).ToHashSet(StringComparer.OrdinalIgnoreCase);

		// Marking runs after all snapshots exist because a queue's redrive target may be listed
		// before or after it. The && binds first, so a name pattern match alone is enough.
		foreach (var queue in queues)
		{
			queue.IsDeadLetterQueue = queue.Arn != null && deadLetterTargets.Contains(queue.Arn) || AgentHelper.IsMatch(queue.Name, config.DeadLetterQueueNamePattern, Logger);
		}

		// Exclusion comes after the dead-letter marking, so an excluded queue's redrive policy
		// still marks its target.
		var monitored = queues.Where(q => !IsExcluded(q.Name, config.ExcludeFilters)).ToList();

		// Dead-letter queues get no age metric; requests and results are keyed by queue name.
		var metricRequests = monitored
			.Where(q => !q.IsDeadLetterQueue)
			.Select(q => new MetricRequest(q.Name, MetricNamespace, OldestMessageAgeMetric, "Maximum", new Dictionary<string, string> { ["QueueName"] = q.Name }))
			.ToList();

		var metrics = await FetchMetricsAsync(ClientFactory.GetCloudWatchClient(account, region), metricRequests, config.EvaluationPeriodMinutes, stoppingToken);

		foreach (var queue in monitored)
		{
			var data = CreateQueueData(account, region, config, queue);

			if (!queue.IsDeadLetterQueue)
			{
				data.OldestMessageAgeSeconds = metrics.Get(queue.Name);
				// A metric fetch error becomes the unavailable reason only when the attribute read
				// did not already set one.
				data.UnavailableReason ??= metrics.Error;
			}

			// Each queue is written as its own message, and its source type chooses the processor
			// that evaluates it.
			await WriteResourceAsync(writer, new MonitorUnionType
			{
				Type = queue.IsDeadLetterQueue ? SourceType.MonitoringSqsDeadLetterQueue : SourceType.MonitoringSqsQueue,

				SqsMonitoringType = new SqsMonitoringUnionType { Items = [data] }
			}, data, cycle, stoppingToken);
		}
	}

	private static SqsQueueData CreateQueueData(AccountSettings account, string region, SqsConfiguration config, QueueSnapshot queue)
	{
		// The first per-queue setting matching name and region wins. Each of its thresholds
		// overrides the default only when set; otherwise the dead-letter or regular account
		// default applies, depending on queue kind.
		var specific = config.SpecificQueues.FirstOrDefault(s => s.Matches(queue.Name, region));

		// For a dead-letter queue both age thresholds are forced to 0, which Reached treats as
		// disabled, regardless of any per-queue setting.
		return new SqsQueueData
		{
			Name = queue.Name,
			AccountDisplayName = account.DisplayName,
			Region = region,
			UnavailableReason = queue.Error,

			MessageCount = queue.MessageCount,
			MessagesOnQueue = queue.MessagesOnQueue,

			MessageCountWarning = specific?.MessageCountWarning ?? (queue.IsDeadLetterQueue ? config.DeadLetterMessageCountWarning : config.MessageCountWarning),
			MessageCountError = specific?.MessageCountError ?? (queue.IsDeadLetterQueue ? config.DeadLetterMessageCountError : config.MessageCountError),

			OldestMessageAgeWarningSeconds = queue.IsDeadLetterQueue ? 0 : specific?.OldestMessageAgeWarningSeconds ?? config.OldestMessageAgeWarningSeconds,
			OldestMessageAgeErrorSeconds = queue.IsDeadLetterQueue ? 0 : specific?.OldestMessageAgeErrorSeconds ?? config.OldestMessageAgeErrorSeconds,
		};
	}

	/// <summary>
	/// A non-null delete key yields a delete payload holding one item with only the queue's
	/// identity; otherwise the payload is empty and carries just the completion flag.
	/// </summary>
	protected override MonitorUnionType CreateControlMessage(SourceType sourceType, bool initialCollectionComplete, AwsMonitorDataCollectorBase.ResourceKey? deleteKey)
	{
		return new MonitorUnionType
		{
			Type = sourceType,
			ResourceUpdateInterval = ResourceUpdateInterval,

			SqsMonitoringType = new SqsMonitoringUnionType
			{
				InitialCollectionComplete = initialCollectionComplete,
				Delete = deleteKey is not null,
				Items = deleteKey is null ? [] : [new SqsQueueData { Name = deleteKey.Name, AccountDisplayName = deleteKey.AccountDisplayName, Region = deleteKey.Region }]
			}
		};
	}

	private sealed class QueueSnapshot
	{
		public QueueSnapshot(string name)
		{
			Name = name;
		}

		public string Name { get; }
		public string? Arn { get; set; }
		public string? DeadLetterTargetArn { get; set; }

		public long? MessageCount { get; set; }
		public long? MessagesOnQueue { get; set; }

		public bool IsDeadLetterQueue { get; set; }
		public string? Error { get; set; }
	}
}

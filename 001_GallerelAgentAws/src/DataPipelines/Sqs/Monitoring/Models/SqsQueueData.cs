namespace Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.Models;

/// <summary>
/// One collected SQS queue. The same shape carries both regular queues and dead-letter queues; the owning
/// pipeline decides which thresholds a queue is judged by.
/// </summary>
public class SqsQueueData : AwsResourceData
{
	/// <summary>
	/// The visible messages on the queue (attribute ApproximateNumberOfMessages). Null when the attributes could
	/// not be read.
	/// </summary>
	public long? MessageCount { get; set; }

	/// <summary>
	/// All messages on the queue:
	/// ApproximateNumberOfMessages + ApproximateNumberOfMessagesNotVisible + ApproximateNumberOfMessagesDelayed.
	/// </summary>
	public long? MessagesOnQueue { get; set; }

	/// <summary>
	/// Age (seconds) of the oldest message on the queue (CloudWatch metric ApproximateAgeOfOldestMessage).
	/// Null for a dead-letter queue.
	/// </summary>
	public double? OldestMessageAgeSeconds { get; set; }

	/// <summary>
	/// Warning threshold, number of messages. 0 disables the check.
	/// </summary>
	public int MessageCountWarning { get; set; }

	/// <summary>
	/// Error threshold, number of messages. 0 disables the check.
	/// </summary>
	public int MessageCountError { get; set; }

	/// <summary>
	/// Warning threshold for the oldest message, in seconds. 0 disables the check. Not applied to dead-letter queues.
	/// </summary>
	public int OldestMessageAgeWarningSeconds { get; set; }

	/// <summary>
	/// Error threshold for the oldest message, in seconds. 0 disables the check. Not applied to dead-letter queues.
	/// </summary>
	public int OldestMessageAgeErrorSeconds { get; set; }
}

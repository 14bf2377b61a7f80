/*
 * SQS thresholds: message count warns at 100 and fails at 1000, oldest message age warns at 300
 * seconds and fails at 900, plus a dead-letter queue name pattern and dead-letter counts that warn
 * and fail at 1 message.
 */
using Gallerel.Agent.Aws.Settings.Base;

namespace Gallerel.Agent.Aws.Settings.Sqs;

public class SqsConfiguration : ServiceConfigurationBase
{
	/// <summary>
	/// Anchored only at the end: "orders-dlq", "orders-dead-letter-queue.fifo" and
	/// "ordersdeadletter" match, while "dlq-orders" does not.
	/// </summary>
	public const string DefaultDeadLetterQueueNamePattern = "(dlq|dead-?letter(-?queue)?)(\\.fifo)?$";

	public int MessageCountWarning { get; set; } = 100;

	public int MessageCountError { get; set; } = 1000;

	public int OldestMessageAgeWarningSeconds { get; set; } = 300;

	public int OldestMessageAgeErrorSeconds { get; set; } = 900;

	public string DeadLetterQueueNamePattern { get; set; } = DefaultDeadLetterQueueNamePattern;

	public int DeadLetterMessageCountWarning { get; set; } = 1;

	public int DeadLetterMessageCountError { get; set; } = 1;

	public List<SpecificSqsQueue> SpecificQueues { get; set; } = [];
}

public class SpecificSqsQueue : SpecificResourceSettings
{
	public int? MessageCountWarning { get; set; }

	public int? MessageCountError { get; set; }

	public int? OldestMessageAgeWarningSeconds { get; set; }

	public int? OldestMessageAgeErrorSeconds { get; set; }
}

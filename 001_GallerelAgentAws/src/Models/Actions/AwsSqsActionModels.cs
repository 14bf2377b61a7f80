/*
 * Holds the SQS views: a dead-letter queue's source queues and redrive tasks, a capped message
 * peek, and a queue's messages over a time window. Each Has flag is derived from its list's count,
 * so the default empty list reads as nothing to show.
 */
namespace Gallerel.Agent.Aws.Models.Actions;

public sealed class SqsDeadLetterQueueDetailsViewModel : AwsActionViewModel
{
    public bool HasSourceQueues => SourceQueues.Count > 0;
    public bool HasRedriveTasks => RedriveTasks.Count > 0;
    public bool HasRedrivePolicy { get; set; }
    public string RetentionPeriod { get; set; } = string.Empty;
    public string QueueUrl { get; set; } = string.Empty;
    public List<SqsSourceQueueRow> SourceQueues { get; set; } = [];
    public List<SqsRedriveTaskRow> RedriveTasks { get; set; } = [];
}

public sealed record SqsSourceQueueRow(string Name, string LinkToAwsConsole);

/// <summary>
/// All columns are strings, including the counts and the start time, so they must be formatted
/// before a row is built.
/// </summary>
public sealed record SqsRedriveTaskRow(string Status, string Started, string Destination,
    string Moved, string ToMove, string FailureReason);

public sealed class SqsMessagesViewModel : AwsActionViewModel
{
    public bool HasMessages => Messages.Count > 0;
    public List<SqsMessageRow> Messages { get; set; } = [];

    /// <summary>Panel's page picker, otherwise unset.</summary>
    public object? Pagination { get; set; }

    /// <summary>Cap on how many messages are peeked.</summary>
    public int MaxPeekedMessages { get; set; }
}

/// <summary>
/// One peeked message.
/// </summary>
public sealed record SqsMessageRow(string MessageId, string Sent, string ReceiveCount, string Body);

/// <summary>The selected queue's contents over a time window.</summary>
public sealed class SqsQueueMessagesViewModel : AwsActionViewModel
{
    public bool HasMessages => Messages.Count > 0;
    /// <summary>
    /// ShownCount is read from this list, while PeekedCount is set apart from it, so nothing keeps
    /// the two equal.
    /// </summary>
    public List<SqsQueueMessageRow> Messages { get; set; } = [];

    /// <summary>Default window, in hours.</summary>
    public int DefaultHours { get; set; }

    /// <summary>From/To as typed back into the boxes, empty when unset.</summary>
    public string From { get; set; } = string.Empty;
    public string To { get; set; } = string.Empty;

    /// <summary>Messages in the window, capped at <see cref="MaxPeekedMessages" />.</summary>
    public int PeekedCount { get; set; }

    /// <summary>How many messages the panel shows.</summary>
    public int ShownCount => Messages.Count;
    /// <summary>
    /// Only Length is tested, so a bound holding just whitespace still counts as a filter.
    /// </summary>
    public bool HasFilter => From.Length > 0 || To.Length > 0;
    public int MaxPeekedMessages { get; set; }
}

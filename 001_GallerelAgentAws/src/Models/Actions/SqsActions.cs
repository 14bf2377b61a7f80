/*
 * Holds the state for three queue and topic actions (posting to an SQS queue, publishing to an SNS
 * topic and listing a topic's subscriptions) and the row shape for queue messages. The post and
 * publish models store only IsFifo and ContentBasedDeduplication and work out their other flags
 * from them, so a caller sets those two and reads the rest.
 */
namespace Gallerel.Agent.Aws.Models.Actions;

/// <summary>
/// Sent and ReceiveCount are kept as display text, while SizeBytes stays numeric.
/// </summary>
public sealed record SqsQueueMessageRow(
    string MessageId,
    string Sent,
    string ReceiveCount,
    int SizeBytes,
    string Body);

/// <summary>
/// Posting to an SQS queue needs more than a body: the queue type decides
/// whether a deduplication id is required, and the body has a hard size cap.
/// </summary>
public sealed class SqsPostViewModel : AwsActionViewModel
{
    public bool IsFifo { get; set; }
    public bool IsStandard => !IsFifo;
    public string QueueType => IsFifo ? "FIFO" : "Standard";

    public bool ContentBasedDeduplication { get; set; }

    /// <summary>Only a FIFO queue without content-based dedup cares about this.</summary>
    public bool RequiresDeduplicationId => IsFifo && !ContentBasedDeduplication;

    /// <summary>
    /// These limits have no defaults here and stay 0 until the caller fills them.
    /// </summary>
    public int MaxMessageSizeBytes { get; set; }
    public int MaxMessageAttributes { get; set; }
    public int MaxDelaySeconds { get; set; }
}

public sealed class SnsPublishViewModel : AwsActionViewModel
{
    public bool IsFifo { get; set; }
    public string TopicType => IsFifo ? "FIFO" : "Standard";

    public bool ContentBasedDeduplication { get; set; }
    /// <summary>
    /// This is the same rule as the SQS post: a FIFO topic with content-based deduplication off
    /// needs an id, and a standard topic never does.
    /// </summary>
    public bool RequiresDeduplicationId => IsFifo && !ContentBasedDeduplication;

    public int MaxMessageSizeBytes { get; set; }
    public int MaxMessageAttributes { get; set; }
    public int MaxSubjectLength { get; set; }
}

/// <summary>
/// Full detail per subscription, including the protocol-specific settings
/// (<see cref="SnsSubscriptionDetailRow.Details"/>) that decide where
/// messages go.
/// </summary>
public sealed class SnsSubscriptionsViewModel : AwsActionViewModel
{
    public List<SnsSubscriptionDetailRow> Subscriptions { get; set; } = [];
    public bool HasSubscriptions => Subscriptions.Count > 0;
    public int ShownCount => Subscriptions.Count;
    /// <summary>
    /// IsTruncated is stored, not derived from the list or from MaxListedSubscriptions, so
    /// ShownCount covers only the rows held.
    /// </summary>
    public bool IsTruncated { get; set; }
    public int MaxListedSubscriptions { get; set; }
}

/// <summary>One subscription, with its protocol-specific settings as <see cref="AwsProperty"/> rows.</summary>
public sealed record SnsSubscriptionDetailRow(
    string Id,
    string Endpoint,
    string Status,
    bool IsConfirmed,
    string Protocol,
    List<AwsProperty> Details);

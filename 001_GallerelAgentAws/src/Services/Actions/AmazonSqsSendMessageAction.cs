/*
 * Describes one message to send to an SQS queue and the send rules of its target queue, which From
 * derives from the queue's attribute dictionary. Each rule is read from one attribute and falls
 * back to a fixed default when that attribute is absent or unusable. The input record exposes its
 * parameters as properties carrying DisplayName and Description attributes.
 */
using System.ComponentModel;

using Amazon.SQS;
using Amazon.SQS.Model;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Input object for Amazon SQS send-message Integration Action.
/// </summary>
/// <param name="Body">Message body.</param>
/// <param name="MessageGroupId">FIFO message group id.</param>
/// <param name="MessageDeduplicationId">FIFO deduplication id.</param>
/// <param name="DelaySeconds">Delay before message becomes visible.</param>
/// <param name="Attributes">Message attributes as JSON object. Attribute types string, number, binary and String.Array are supported.</param>
public sealed record SqsSendMessageInput(
    [property: DisplayName("Body")]
    [property: Description("SQS message body. Limited by the queue's MaximumMessageSize attribute (1 KB to 1 MB, default 256 KB).")]
    string Body,
    [property: DisplayName("MessageGroupId")]
    [property: Description("FIFO queues only. Required when the target queue name ends with .fifo. Use a stable value such as customer id or order id.")]
    string? MessageGroupId = null,
    [property: DisplayName("MessageDeduplicationId")]
    [property: Description("FIFO queues only. Optional unless ContentBasedDeduplication is disabled on the queue. Defaults to a SHA-256 hash of the body when missing.")]
    string? MessageDeduplicationId = null,
    [property: DisplayName("DelaySeconds")]
    [property: Description("Seconds to delay before the message becomes visible. Range depends on the queue setting.")]
    int? DelaySeconds = null,
    [property: DisplayName("Attributes")]
    [property: Description("JSON object of message attributes. Attribute types: 'string', 'number', 'binary' (base64) and 'String.Array' (JSON array of strings).")]
    string? Attributes = null);

/// <summary>
/// Settings exposed to clients for Amazon SQS queue send messages.
/// </summary>
/// <param name="IsFifo">True when the queue is a FIFO queue (and therefore requires MessageGroupId).</param>
/// <param name="ContentBasedDeduplication">True when the queue derives deduplication id from the body.</param>
/// <param name="MaxMessageSizeBytes">Maximum message size in bytes configured on the queue.</param>
public sealed record SqsQueueSendSettings(
    bool IsFifo,
    bool ContentBasedDeduplication,
    int MaxMessageSizeBytes)
{
    /// <summary>
    /// Builds settings from queue attributes returned from GetQueueAttributesRequest.
    /// </summary>
    public static SqsQueueSendSettings From(string queueName, IReadOnlyDictionary<string, string> attributes)
    {
        // A FifoQueue attribute, when present, decides alone: it is matched against "true"
        // ignoring case, so "TRUE" counts and any other value, even an empty one, gives false.
        // Only when the key is absent does the queue name decide, through
        // SqsActionServiceBase.IsFifoName.
        var fifo = attributes.TryGetValue(QueueAttributeName.FifoQueue, out var fifoFlag)
            ? string.Equals(fifoFlag, "true", StringComparison.OrdinalIgnoreCase)
            : SqsActionServiceBase.IsFifoName(queueName);

        // Content-based deduplication is reported only for FIFO queues, so a standard queue whose
        // attribute reads "true" still yields false; a missing attribute also yields false.
        var contentBased = fifo
            && string.Equals(attributes.GetValueOrDefault(QueueAttributeName.ContentBasedDeduplication), "true", StringComparison.OrdinalIgnoreCase);

        // A missing, non-numeric, zero or negative size falls back to 262144 bytes (256 KB). For
        // example, "1024" gives 1024, while "0" or "abc" gives 262144. Larger values are kept
        // without an upper bound.
        var maximumMessageSize = int.TryParse(attributes.GetValueOrDefault(QueueAttributeName.MaximumMessageSize), out var max) && max > 0
            ? max
            : SqsActionServiceBase.DefaultMaxMessageSizeBytes;

        return new SqsQueueSendSettings(fifo, contentBased, maximumMessageSize);
    }
}

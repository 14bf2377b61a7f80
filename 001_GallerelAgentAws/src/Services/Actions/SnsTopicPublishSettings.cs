/*
 * Works out, from a topic's name and attribute map, whether test messages need FIFO handling and
 * whether the topic deduplicates by content itself.
 */
namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// What Gallerel needs to know about an SNS topic in order to send it a test message.
/// </summary>
public sealed record SnsTopicPublishSettings(bool IsFifo, bool ContentBasedDeduplication)
{
    /// <summary>
    /// A topic is a FIFO topic when its "FifoTopic" attribute says so, or, failing that, when
    /// its name ends in ".fifo" (which is how AWS names those topics).
    /// </summary>
    public static SnsTopicPublishSettings From(string topicName, IReadOnlyDictionary<string, string> attributes)
    {
        // An explicit FifoTopic attribute wins over the name, so 'orders.fifo' with FifoTopic
        // 'false' is treated as a standard topic.
        var isFifo = attributes.TryGetValue("FifoTopic", out var fifoTopic)
            ? string.Equals(fifoTopic, "true", StringComparison.OrdinalIgnoreCase)
            : topicName.EndsWith(".fifo", StringComparison.OrdinalIgnoreCase);

        // Content-based deduplication is only reported for FIFO topics. A missing attribute gives
        // null, which never equals 'true'.
        var contentBasedDeduplication = isFifo && string.Equals(
            attributes.GetValueOrDefault("ContentBasedDeduplication"),
            "true",
            StringComparison.OrdinalIgnoreCase);

        return new SnsTopicPublishSettings(isFifo, contentBasedDeduplication);
    }
}

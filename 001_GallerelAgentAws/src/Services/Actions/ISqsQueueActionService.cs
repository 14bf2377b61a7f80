/*
 * One contract serves ordinary queues and dead-letter queues alike. Both get details, threshold
 * editing, purge, sending a message, viewing messages, and deleting messages. The dead-letter
 * interface inherits all of these and adds paged message reading and redrive to the source queues,
 * so anything that accepts ISqsQueueActionService also accepts the dead-letter service. Views
 * return untyped models, and every change reports an AwsActionResult.
 */
using Gallerel.Agent.Aws.Models.Actions;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Handles on demand tool invocations for SQS queues and SQS dead-letter queues.
/// </summary>
public interface ISqsQueueActionService
{
    Task<object?> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    Task<object?> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    Task<AwsActionResult> EditThresholdsAsync(string resourceName, string applicationName, IReadOnlyDictionary<string, string?> values, string? description, bool reset, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes only the queue's identity, with no filter, so it applies to the whole queue.
    /// </summary>
    Task<AwsActionResult> PurgeAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds the form that SendMessageAsync later receives as SqsSendMessageInput.
    /// </summary>
    Task<object?> GetPostViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    Task<AwsActionResult> SendMessageAsync(string resourceName, string applicationName, SqsSendMessageInput input, CancellationToken cancellationToken = default);

    /// <summary>
    /// from and to are nullable strings, so either bound of the view may be left out.
    /// </summary>
    Task<object?> GetViewMessagesViewModelAsync(string resourceName, string applicationName, string? from, string? to, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a collection of message ids, so several messages can be deleted in one call.
    /// </summary>
    Task<AwsActionResult> DeleteMessagesAsync(string resourceName, string applicationName, IReadOnlyCollection<string> messageIds, CancellationToken cancellationToken = default);
}

/// <summary>
/// The actions that only exist on a dead-letter queue.
/// </summary>
public interface ISqsDeadLetterQueueActionService : ISqsQueueActionService
{
    /// <summary>
    /// Reads a page of the messages in the dead-letter queue.
    /// </summary>
    Task<object?> GetMessagesViewModelAsync(string resourceName, string applicationName, int page, CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts redriving the messages of a dead-letter queue to its source queues.
    /// </summary>
    Task<AwsActionResult> StartRedriveAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
}

/*
 * Builds the live pages for a dead-letter queue and starts a redrive of its messages. The details
 * view gets the redrive operation and the thresholds first. Inside ReadLiveDataAsync it then reads
 * the queue attributes through ReadQueueAsync, pages through every source queue and lists up to
 * ten move tasks. The messages view has no offset to read from, so it receives messages again and
 * again under a short visibility timeout and removes duplicates by MessageId. It then cuts the
 * requested page out of everything peeked so far. StartRedriveAsync looks up the queue URL and ARN
 * again and starts a move task that sets only the source.
 */
using Amazon.SQS;
using Amazon.SQS.Model;
using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.Models.Actions;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.SettingsProtection;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Action service for an Amazon SQS dead-letter queue. In addition to the live queue values it
/// shows which source queues redrive into it, the in-flight move (redrive) tasks, and a bounded peek of
/// the messages waiting in it. The only operation is starting a redrive of the messages back to their
/// source queues.
/// </summary>
public class SqsDeadLetterQueueActionService(
    ILogger<SqsDeadLetterQueueActionService> logger,
    IOptionsMonitor<AgentSettingsModel> settings,
    IAwsClientFactory clientFactory,
    IAwsConsoleLinkService consoleLinks,
    ISaveProtectedSettingsService saveProtectedSettingsService)
    : SqsActionServiceBase(logger, settings, clientFactory, consoleLinks, saveProtectedSettingsService), ISqsDeadLetterQueueActionService
{
    /// <summary>The operation name used to start a redrive towards the source queues.</summary>
    public const string StartRedriveOperationName = "StartRedrive";

    /// <summary>The number of messages shown per page on the messages tab.</summary>
    public const int MessagesPageSize = 10;

    /// <summary>The maximum number of messages peeked to render the messages tab.</summary>
    public const int MaxPeekedMessages = 100;

    /// <summary>The visibility timeout used while peeking, so the messages return to the queue.</summary>
    public const int PeekVisibilityTimeoutSeconds = 5;

    /// <summary>The maximum number of characters of a message body shown in the list.</summary>
    public const int MaxBodyLength = 2000;

    /// <inheritdoc/>
    protected override string CategoryName => "SQS Dead-Letter Queue";

    /// <inheritdoc/>
    protected override bool IsDeadLetterQueue => true;

    /// <summary>Gets the details view model for a dead-letter queue.</summary>
    public async Task<object> GetDetailsViewModelAsync(string resourceName, string? applicationName, CancellationToken cancellationToken = default)
    {
        // The context gives the account and region that every SQS client below is created for.
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<SqsDeadLetterQueueDetailsViewModel>("Details", resourceName, context);

        // The operation is added without any condition and before the live read, so it is listed
        // whatever the outcome of that read.
        viewModel.Operations.Add(new AwsOperation
        {
            Name = StartRedriveOperationName,
            DisplayName = "Start redrive",
            ConfirmMessage = "Are you sure you want to move all messages on this dead-letter queue back to their source queues? The messages are processed again by the consumers of those queues.",
            SuccessMessage = "The redrive has started",
            Icon = "fa-share",
            ButtonClass = "btn-warning",
        });

        // The thresholds are added outside the live read, so no AWS call is needed to show them.
        AddThresholds(viewModel, context, resourceName);

        await ReadLiveDataAsync(viewModel, async () =>
        {
            var sqs = ClientFactory.GetSqsClient(context.Account, context.Region);
            // The source-queue lookup and the task listing below read viewModel.QueueUrl and
            // viewModel.Arn, so this call has to run before them.
            var (queueUrl, attributes) = await ReadQueueAsync(viewModel, context, resourceName, cancellationToken);
            viewModel.QueueUrl = queueUrl;

            // Only the presence of the key is checked here; the contents of the policy are not
            // parsed.
            viewModel.HasRedrivePolicy = attributes.ContainsKey("RedrivePolicy");
            viewModel.RetentionPeriod = AgentHelper.FormatRetentionPeriod(attributes.GetValueOrDefault("MessageRetentionPeriod"));

            // The queues whose redrive policy routes their failed messages to this dead-letter queue.
            var sourceQueueUrls = new List<string>();
            // A null token asks for the first page. The loop ends once the service returns no
            // token, or an empty one.
            string? nextToken = null;

            do
            {
                // MaxPeekedMessages (100) is reused as the page size of this listing. Every page
                // is collected, so the list of source queues has no cap.
                var page = await sqs.ListDeadLetterSourceQueuesAsync(new ListDeadLetterSourceQueuesRequest
                {
                    QueueUrl = viewModel.QueueUrl,
                    MaxResults = MaxPeekedMessages,
                    NextToken = nextToken,
                }, cancellationToken);

                // A null QueueUrls list counts as empty. The row name is the text after the last
                // '/', so a URL ending in /orders shows "orders".
                viewModel.SourceQueues.AddRange((page.QueueUrls ?? []).Select(url => new SqsSourceQueueRow(AgentHelper.LastSegment(url, '/'), ConsoleLinks.GetSqsQueueUrl(context.Region, url))));

                nextToken = page.NextToken;
            }
            while (!string.IsNullOrEmpty(nextToken));

            // The in-flight redrive tasks of this dead-letter queue.
            if (!string.IsNullOrEmpty(viewModel.Arn))
            {
                // This is a single request with no NextToken, so at most MessagesPageSize (10)
                // tasks are shown. It is skipped when no ARN was read.
                var tasks = await sqs.ListMessageMoveTasksAsync(new ListMessageMoveTasksRequest
                {
                    SourceArn = viewModel.Arn,
                    MaxResults = MessagesPageSize,
                }, cancellationToken);

                viewModel.RedriveTasks.AddRange((tasks.Results ?? []).Select(task =>
                {
                    var status = task.Status ?? string.Empty;
                    // StartedTimestamp holds epoch milliseconds, so 0 would format as 1970-01-01.
                    // A missing value leaves the cell empty.
                    var started = task.StartedTimestamp is > 0 and var ms ? AgentHelper.FormatUtc(DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime) : string.Empty;
                    // An empty DestinationArn is shown as "Source queues". Otherwise the text
                    // after the last ':' is shown, so an ARN ending in :retry shows "retry".
                    var destination = string.IsNullOrEmpty(task.DestinationArn) ? "Source queues" : AgentHelper.LastSegment(task.DestinationArn, ':');
                    var moved = task.ApproximateNumberOfMessagesMoved.ToString();
                    var toMove = task.ApproximateNumberOfMessagesToMove.ToString();

                    return new SqsRedriveTaskRow(status, started, destination, moved, toMove, task.FailureReason ?? string.Empty);
                }));
            }
        });

        // The view model is returned even when the live read did not complete, together with the
        // operation and thresholds added above.
        return viewModel;
    }

    /// <summary>Gets one page of peeked messages on the messages tab of a dead-letter queue.</summary>
    public async Task<object> GetMessagesViewModelAsync(string resourceName, string? applicationName, int page, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<SqsMessagesViewModel>("Messages", resourceName, context);
        // Tells the view the cap on peeked messages, so it can show that the list is limited.
        viewModel.MaxPeekedMessages = MaxPeekedMessages;

        // Limits the page to the range 1 to 10 (100 / 10). Page 0 becomes 1, and page 15 becomes
        // 10.
        page = Math.Clamp(page, 1, MaxPeekedMessages / MessagesPageSize);

        await ReadLiveDataAsync(viewModel, async () =>
        {
            var sqs = ClientFactory.GetSqsClient(context.Account, context.Region);
            var (queueUrl, attributes) = await ReadQueueAsync(viewModel, context, resourceName, cancellationToken);

            // Receiving has no offset, so every message up to the end of the requested page has to
            // be peeked. For page 3 that is 30.
            var wanted = page * MessagesPageSize;
            // Keyed by MessageId because a message can come back within this loop once its
            // 5-second visibility has run out. TryAdd keeps the first copy it saw.
            var peeked = new Dictionary<string, Message>();
            // Counts every receive that returned nothing; the two empty receives do not need to
            // come one after the other.
            var emptyReceives = 0;

            // Allows at most 2 × page receives: for page 3 that is 6 receives of up to 10
            // messages. The loop stops early once enough messages are collected or after two empty
            // receives.
            for (var attempt = 0; attempt < wanted / MessagesPageSize * 2 && peeked.Count < wanted && emptyReceives < 2; attempt++)
            {
                // A short poll (WaitTimeSeconds 0) can return fewer messages than are waiting,
                // which is why the loop allows extra attempts. Receiving does not delete anything:
                // after 5 seconds the messages become visible again. It does raise their
                // ApproximateReceiveCount.
                var response = await sqs.ReceiveMessageAsync(new ReceiveMessageRequest
                {
                    QueueUrl = queueUrl,
                    MaxNumberOfMessages = MessagesPageSize,
                    VisibilityTimeout = PeekVisibilityTimeoutSeconds,
                    WaitTimeSeconds = 0,
                    MessageSystemAttributeNames = ["SentTimestamp", "ApproximateReceiveCount"],
                }, cancellationToken);

                var messages = response.Messages ?? [];

                if (messages.Count == 0)
                {
                    emptyReceives++;
                }

                foreach (var m in messages)
                {
                    peeked.TryAdd(m.MessageId, m);
                }
            }

            // For page 3 this takes items 21–30 of the collected messages, or fewer if fewer were
            // peeked. Every call peeks the queue anew, so pages from different requests can
            // overlap.
            var pageMessages = peeked.Values.Skip((page - 1) * MessagesPageSize).Take(MessagesPageSize).ToList();

            viewModel.Messages.AddRange(pageMessages.Select(ToMessageRow));

            // The message count can change while the queue is peeked, so the number of pages may differ from the one shown before.
            long.TryParse(attributes.GetValueOrDefault("ApproximateNumberOfMessages"), out var queueDepth);
            // The total is capped at 100. The larger of the reported depth and the peeked count is
            // used, because either one can lag behind: a depth of 250 gives 100, and a depth of 4
            // with 12 peeked gives 12. A depth that fails to parse counts as 0.
            var totalMessages = (int)Math.Min(MaxPeekedMessages, Math.Max(queueDepth, peeked.Count));

            viewModel.Pagination = ActionPaginationHelper.Build(totalMessages, page, MessagesPageSize, pageMessages.Count);
        });

        // If the live read ended before Pagination was set, pagination is built for zero messages
        // so the view always has a value.
        viewModel.Pagination ??= ActionPaginationHelper.Build(0, page, MessagesPageSize, 0);

        return viewModel;
    }

    /// <summary>Starts a redrive, moving all messages on a dead-letter queue back to their source queues.</summary>
    public Task<AwsActionResult> StartRedriveAsync(string resourceName, string? applicationName, CancellationToken cancellationToken = default)
    {
        // The context is resolved outside ExecuteAsync, so the delegate uses the same account and
        // region.
        var context = ResolveContext(applicationName);

        return ExecuteAsync("Start redrive", $"The messages on dead-letter queue '{resourceName}' are being moved back to their source queues", async () =>
        {
            var sqs = ClientFactory.GetSqsClient(context.Account, context.Region);
            // The URL is looked up again here, because this path does not build a view model.
            var queueUrl = await GetQueueUrlAsync(sqs, resourceName, cancellationToken);

            var attributes = await sqs.GetQueueAttributesAsync(new GetQueueAttributesRequest
            {
                QueueUrl = queueUrl,
                AttributeNames = ["QueueArn"],
            }, cancellationToken);

            // If the ARN is missing, this throws instead of starting a task without a source.
            var arn = attributes.Attributes?.GetValueOrDefault("QueueArn") ?? throw new InvalidOperationException($"The ARN of queue '{resourceName}' could not be read.");

            // Only SourceArn is set, so the task has no DestinationArn. The details view shows
            // such a task as "Source queues".
            await sqs.StartMessageMoveTaskAsync(new StartMessageMoveTaskRequest { SourceArn = arn }, cancellationToken);
        });
    }

    /// <summary>
    /// Turns one received message into a list row, using the system attributes requested in
    /// GetMessagesViewModelAsync.
    /// </summary>
    private static SqsMessageRow ToMessageRow(Message message)
    {
        // Null attributes are treated as an empty dictionary, so every value below falls back to
        // its default.
        var attributes = message.Attributes ?? new Dictionary<string, string>();

        // The time is formatted from SentTimestamp, which is in epoch milliseconds. A missing or
        // unparsable value leaves the cell empty.
        var sent = long.TryParse(attributes.GetValueOrDefault("SentTimestamp"), out var sentMs)
            ? AgentHelper.FormatUtc(DateTimeOffset.FromUnixTimeMilliseconds(sentMs).UtcDateTime)
            : string.Empty;

        var body = message.Body ?? string.Empty;

        // The receive count shows "-" when it is absent. A body longer than 2000 characters is
        // cut, so a 2500-character body shows its first 2000 followed by " …".
        return new SqsMessageRow(
            message.MessageId,
            sent,
            attributes.GetValueOrDefault("ApproximateReceiveCount") ?? "-",
            body.Length > MaxBodyLength ? $"{body[..MaxBodyLength]} …" : body);
    }
}

/*
 * Serves the operator actions on one SQS queue for the agent's Edit, Send and Messages forms. Each
 * action resolves an account and region context, exchanges the queue name for a URL and calls SQS
 * through a client from the factory. Read actions fill a view model from a GetQueueAttributes call
 * with "All" attributes, through ReadQueueAsync, and AddThresholds adds the graded thresholds from
 * the account's SQS settings or from a queue-specific entry, which EditThresholdsAsync writes
 * back. Sending checks the input against the queue's own limits in a static builder before any
 * send call. Peeking and deleting both receive messages under a five-second visibility timeout in
 * bounded loops, so a peek only hides messages briefly and deletion removes only messages it can
 * find again by id.
 */
using System.Text.Json;

using Amazon.SQS;
using Amazon.SQS.Model;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.Models.Actions;
using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.Sqs;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// The actions for a single SQS queue. The Standard and Dead letter monitors share all of it:
/// the queue URL lookup, the attribute read behind every value on the Edit form and the purge
/// are identical. The dead-letter monitor flips <see cref="IsDeadLetterQueue"/>, which changes
/// which thresholds the Edit form asks for and which threshold pair a queue is graded against.
/// </summary>
public abstract class SqsActionServiceBase : AwsActionServiceBase
{
    public const string PurgeOperationName = "PurgeQueue";

    /// <summary>SQS accepts at most 10 message attributes on a single message.</summary>
    public const int MaxMessageAttributes = 10;

    /// <summary>SQS accepts a delay of at most 900 seconds on a Standard queue message.</summary>
    public const int MaxDelaySeconds = 900;

    /// <summary>The default maximum message body size: 256 KiB.</summary>
    public const int DefaultMaxMessageSizeBytes = 262144;

    public const string SendMessageOperationName = "SendMessage";

    /// <summary>
    /// "View Messages" lets an operator peek at what is sitting on a queue. It <b>does not
    /// consume</b> the messages: a peeked message is hidden from every other receiver only for a
    /// brief period, then becomes visible again. That is the whole point - an operator is
    /// usually looking at a queue to find out <i>why</i> it is backing up, and must not make the
    /// backlog disappear in the process of looking at it.
    /// </summary>
    public const string ViewMessagesTitle = "View Messages";

    /// <summary>At most this many messages are peeked for display, and deleted at a time.</summary>
    public const int ViewMessagesMaxPeeked = 100;

    /// <summary>
    /// How long a peeked message stays hidden from other receivers. Deliberately short: if the
    /// operator's browser disappears, the message reappears within seconds and no consumer is
    /// held off for longer than necessary.
    /// </summary>
    public const int ViewMessagesVisibilityTimeoutSeconds = 5;

    /// <summary>Bodies are trimmed for display; the list is for reconnaissance, not for reading.</summary>
    public const int ViewMessagesMaxBodyLength = 20000;

    /// <summary>
    /// When nothing is entered the view looks at the last 24 hours, not at everything that was
    /// ever sent.
    /// </summary>
    public const int DefaultViewMessagesHours = 24;

    /// <summary>
    /// Minute precision with no offset: the window is echoed back in this form, which is why the To
    /// bound covers its whole minute further down.
    /// </summary>
    private const string DateTimeInputFormat = "yyyy-MM-ddTHH:mm";

    /// <summary>
    /// Hard ceiling on receive calls when looking for the messages to delete. SQS may hand back
    /// fewer messages than asked for (a receive only samples the queue), so the loop has to keep
    /// asking, but it must never turn into an unbounded spin.
    /// </summary>
    public const int DeleteMessagesMaxReceives = 30;

    protected SqsActionServiceBase(ILogger logger, IOptionsMonitor<AgentSettingsModel> settings, IAwsClientFactory clientFactory, IAwsConsoleLinkService consoleLinks, ISaveProtectedSettingsService saveProtectedSettingsService) : base(logger, settings, clientFactory, consoleLinks, saveProtectedSettingsService)
    {
    }

    /// <summary>True for the dead-letter queue monitor; false for the standard one.</summary>
    protected abstract bool IsDeadLetterQueue { get; }

    /// <summary>
    /// Builds the Edit form. Thresholds come from settings alone, so they are added first; the live
    /// queue figures are then read by handing the AWS read to ReadLiveDataAsync as a delegate.
    /// </summary>
    public async Task<object> GetEditViewModelAsync(string resourceName, string? applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<AwsActionViewModel>("Edit", resourceName, context);
        AddThresholds(viewModel, context, resourceName);

        await ReadLiveDataAsync(viewModel, () => ReadQueueAsync(viewModel, context, resourceName, cancellationToken));

        return viewModel;
    }

    /// <summary>
    /// Saves or resets the thresholds of one queue. The four keys read here are the keys
    /// AddThresholds puts on the form, so renaming one on either side breaks the round trip. A
    /// threshold that reads as null is stored as null on the queue's entry.
    /// </summary>
    public async Task<AwsActionResult> EditThresholdsAsync(string resourceName, string? applicationName, IReadOnlyDictionary<string, string>? values, string? description, bool reset, CancellationToken cancellationToken = default)
    {
        try
        {
            var context = ResolveContext(applicationName);
            // The ??= attaches a new SqsConfiguration to the account when it has none, so the
            // queue-specific list below has somewhere to live; AddThresholds only reads with ??
            // and never attaches one.
            var settingsSet = context.Account.Sqs ??= new SqsConfiguration();

            var messageCountWarning = ReadThreshold(values, "MessageCountWarning", int.MaxValue);
            var messageCountError = ReadThreshold(values, "MessageCountError", int.MaxValue);
            // The dead-letter monitor is graded on message count alone, so its age thresholds are
            // always null, and saving clears any age pair stored on the queue's entry.
            var ageWarning = IsDeadLetterQueue ? null : ReadThreshold(values, "OldestMessageAgeWarningSeconds", int.MaxValue);
            var ageError = IsDeadLetterQueue ? null : ReadThreshold(values, "OldestMessageAgeErrorSeconds", int.MaxValue);

            // Order is checked only for the standard monitor. A field that reads as null is
            // replaced by the account value before comparing, so a lone entered Error is still
            // compared against the account's Warning.
            if (!IsDeadLetterQueue)
            {
                EnsureOrder(messageCountWarning ?? settingsSet.MessageCountWarning, messageCountError ?? settingsSet.MessageCountError, "message count");
                EnsureOrder(ageWarning ?? settingsSet.OldestMessageAgeWarningSeconds, ageError ?? settingsSet.OldestMessageAgeErrorSeconds, "oldest message age");
            }

            return await SaveSpecificAsync(settingsSet.SpecificQueues, resourceName, context.Region, reset, description,
                specific =>
                {
                    specific.MessageCountWarning = messageCountWarning;
                    specific.MessageCountError = messageCountError;
                    specific.OldestMessageAgeWarningSeconds = ageWarning;
                    specific.OldestMessageAgeErrorSeconds = ageError;
                });
        }
        catch (ArgumentException ex)
        {
            // An ArgumentException raised while reading or checking the thresholds becomes a "Bad
            // Settings" result, with its message in both text fields; any other exception,
            // including one from saving, reaches the caller.
            return AwsActionResult.Failed("Bad Settings", ex.Message, ex.Message);
        }
    }

    public Task<AwsActionResult> PurgeAsync(string resourceName, string? applicationName, CancellationToken cancellationToken = default)
    {
        // The context is resolved before ExecuteAsync is entered, and the lambda only captures it,
        // so if resolving throws it does so outside ExecuteAsync.
        var context = ResolveContext(applicationName);

        return ExecuteAsync("Purge",
            "All messages on queue '" + resourceName + "' are being deleted. This can take up to 60 seconds",
            async () =>
            {
                var sqs = ClientFactory.GetSqsClient(context.Account, context.Region);
                var queueUrl = await GetQueueUrlAsync(sqs, resourceName, cancellationToken);
                await sqs.PurgeQueueAsync(new PurgeQueueRequest { QueueUrl = queueUrl }, cancellationToken);
            });
    }

    /// <summary>Pre-fills the Send form with what the queue will accept and whether it is a FIFO queue.</summary>
    public async Task<object> GetPostViewModelAsync(string resourceName, string? applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<SqsPostViewModel>("Post", resourceName, context);

        // These defaults are set before the live read, so the form still carries limits if the
        // lambda never reaches its assignments; in that case the FIFO flag comes from the queue
        // name alone.
        viewModel.MaxMessageAttributes = MaxMessageAttributes;
        viewModel.MaxDelaySeconds = MaxDelaySeconds;
        viewModel.MaxMessageSizeBytes = DefaultMaxMessageSizeBytes;
        viewModel.IsFifo = IsFifoName(resourceName);

        await ReadLiveDataAsync(viewModel, async () =>
        {
            var (_, attributes) = await ReadQueueAsync(viewModel, context, resourceName, cancellationToken);
            // From derives the FIFO mode, content-based deduplication and the size limit from the
            // attributes. SendMessageAsync uses the same derivation, so the limits the form shows
            // are the limits the send enforces.
            var settings = SqsQueueSendSettings.From(resourceName, attributes);

            viewModel.IsFifo = settings.IsFifo;
            viewModel.ContentBasedDeduplication = settings.ContentBasedDeduplication;
            viewModel.MaxMessageSizeBytes = settings.MaxMessageSizeBytes;

            viewModel.AddProperty("Maximum message size (bytes)", settings.MaxMessageSizeBytes);

            if (settings.IsFifo)
            {
                // Deduplication only applies to FIFO queues, so this row appears only for them.
                viewModel.AddProperty("Content-based deduplication", settings.ContentBasedDeduplication ? "Enabled" : "Disabled");
            }
        });

        return viewModel;
    }

    /// <summary>
    /// Sends one message to the queue. The message goes to the queue itself, never to any
    /// subscriber, and nothing is published anywhere: this is a direct <c>SendMessage</c> call.
    /// </summary>
    public async Task<AwsActionResult> SendMessageAsync(string resourceName, string? applicationName, SqsSendMessageInput input, CancellationToken cancellationToken = default)
    {
        // Resolved outside the try, so anything it throws reaches the caller instead of becoming a
        // failed result.
        var context = ResolveContext(applicationName);

        try
        {
            var sqs = ClientFactory.GetSqsClient(context.Account, context.Region);
            var queueUrl = await GetQueueUrlAsync(sqs, resourceName, cancellationToken);

            // Attributes are read on purpose: a FIFO queue needs a message group id (and takes
            // a deduplication id unless content-based deduplication is switched on), and a
            // standard queue's delay and size limits come from the queue itself.
            var attributesResponse = await sqs.GetQueueAttributesAsync(new GetQueueAttributesRequest
            {
                QueueUrl = queueUrl,
                AttributeNames = ["All"]
            }, cancellationToken);

            // The ?? [] lets From work on an empty set when the response carries no attributes.
            var settings = SqsQueueSendSettings.From(resourceName, attributesResponse.Attributes ?? []);

            // All validation happens here, before any message leaves. Its ArgumentException lands
            // in the first catch below and is reported as bad input, not logged as an error.
            var request = BuildSendMessageRequest(queueUrl, settings, input);

            var response = await sqs.SendMessageAsync(request, cancellationToken);

            Logger.LogInformation("Sent message '{MessageId}' to SQS queue '{Queue}'", response.MessageId, resourceName);

            return AwsActionResult.Succeeded("Send message", "The message was sent to queue '" + resourceName + "' with message id " + response.MessageId);
        }
        catch (ArgumentException ex)
        {
            return AwsActionResult.Failed("Input data is incorrect", ex.Message, ex.Message);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so the general catch below does not report it as a failed
            // send.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure from the lookup, the attribute read or the send is logged with the
            // exception and returned as a failed result.
            Logger.LogError(ex, "Sending a message to SQS queue '{Queue}' failed", resourceName);
            return AwsActionResult.Failed("Send message Failed", ex.Message, ex.Message);
        }
    }

    /// <summary>
    /// Builds the <c>SendMessage</c> request, rejecting anything this queue would refuse.
    /// Public static for unit testing: no AWS access needed to check the message limits.
    /// </summary>
    public static SendMessageRequest BuildSendMessageRequest(string queueUrl, SqsQueueSendSettings settings, SqsSendMessageInput input)
    {
        // IsNullOrEmpty is used, so a body made only of spaces passes this check.
        if (string.IsNullOrEmpty(input.Body))
        {
            throw new ArgumentException("The message body is required.");
        }

        var request = new SendMessageRequest
        {
            QueueUrl = queueUrl,
            MessageBody = input.Body
        };

        // Parsing can throw before the size check runs. MessageAttributes is set only when there
        // is at least one attribute, so an empty entry sends none.
        var attributes = ParseMessageAttributes(input.Attributes);
        if (attributes.Count > 0)
        {
            request.MessageAttributes = attributes;
        }

        // SQS counts the body and every attribute name, type and value against the size limit.
        var messageSize = System.Text.Encoding.UTF8.GetByteCount(input.Body) + attributes.Sum(a =>
            System.Text.Encoding.UTF8.GetByteCount(a.Key) + System.Text.Encoding.UTF8.GetByteCount(a.Value.DataType) + System.Text.Encoding.UTF8.GetByteCount(a.Value.StringValue));

        // Example: a body of "hello" (5 bytes) with one attribute named "k", valued "v", counts 5
        // + 1 + 6 ("String") + 1 = 13 bytes. The comparison is strictly greater-than, so a message
        // of exactly the queue's limit is accepted.
        if (messageSize > settings.MaxMessageSizeBytes)
        {
            throw new ArgumentException($"The message is {messageSize} bytes, which is more than the {settings.MaxMessageSizeBytes} bytes this queue accepts.");
        }

        // FIFO queues need a group id and take a deduplication id when one is given; otherwise
        // they require content-based deduplication. Because of the if/else-if, the delay entry is
        // never read for a FIFO queue.
        if (settings.IsFifo)
        {
            if (string.IsNullOrWhiteSpace(input.MessageGroupId))
            {
                throw new ArgumentException("A message group id is required for a FIFO queue.");
            }

            // The whitespace check above guarantees the trimmed group id is not empty; the same
            // holds for the deduplication id below.
            request.MessageGroupId = input.MessageGroupId.Trim();

            if (!string.IsNullOrWhiteSpace(input.MessageDeduplicationId))
            {
                request.MessageDeduplicationId = input.MessageDeduplicationId.Trim();
            }
            else if (!settings.ContentBasedDeduplication)
            {
                throw new ArgumentException("A message deduplication id is required, because content-based deduplication is not enabled on this FIFO queue.");
            }
        }
        else if (input.DelaySeconds is { } delaySeconds)
        {
            // The range is inclusive: 0 and 900 pass, while -1 and 901 fail. A delay of 0 leaves
            // DelaySeconds unset, so the request carries no delay of its own.
            if (delaySeconds < 0 || delaySeconds > MaxDelaySeconds)
            {
                throw new ArgumentException($"The delay must be between 0 and {MaxDelaySeconds} seconds.");
            }

            if (delaySeconds > 0)
            {
                request.DelaySeconds = delaySeconds;
            }
        }

        return request;
    }

    /// <summary>
    /// Parses the attributes entry into message attributes. Only the <c>String</c> data type is
    /// available from the console. Public static for unit testing.
    /// </summary>
    public static Dictionary<string, MessageAttributeValue> ParseMessageAttributes(string? attributes)
        => MessageAttributeParser.Parse(attributes)
            .ToDictionary(a => a.Key, a => new MessageAttributeValue { DataType = "String", StringValue = a.Value }, StringComparer.Ordinal);

    /// <summary>A queue whose name ends in <c>.fifo</c> is a FIFO queue. Public static for unit testing.</summary>
    public static bool IsFifoName(string queueName) => queueName.EndsWith(".fifo", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The actions are given the queue <b>name</b>, not a URL: SQS has no call that takes a name,
    /// so the name is exchanged for a URL once, up front.
    /// </summary>
    protected static async Task<string> GetQueueUrlAsync(IAmazonSQS sqs, string queueName, CancellationToken cancellationToken)
    {
        // If no queue has this name in the client's region, the SDK call fails with an exception,
        // which the calling action handles.
        var response = await sqs.GetQueueUrlAsync(new GetQueueUrlRequest { QueueName = queueName }, cancellationToken);
        return response.QueueUrl;
    }

    /// <summary>
    /// Reads the queue's attributes into the view model and returns the queue URL together with
    /// those attributes.
    /// </summary>
    protected async Task<(string QueueUrl, Dictionary<string, string> Attributes)> ReadQueueAsync(AwsActionViewModel viewModel, AwsActionContext context, string queueName, CancellationToken cancellationToken)
    {
        // ReadQueueAsync makes its own lookup and attribute read. Returning both the URL and the
        // attributes spares the callers another round trip: GetPostViewModelAsync uses the
        // attributes, and GetViewMessagesViewModelAsync uses the URL.
        var sqs = ClientFactory.GetSqsClient(context.Account, context.Region);
        var queueUrl = await GetQueueUrlAsync(sqs, queueName, cancellationToken);

        var attributesResponse = await sqs.GetQueueAttributesAsync(new GetQueueAttributesRequest
        {
            QueueUrl = queueUrl,
            AttributeNames = ["All"]
        }, cancellationToken);

        // With no attributes, every property below gets a missing value and the available count
        // falls back to "-".
        var attributes = attributesResponse.Attributes ?? [];

        viewModel.LinkToAwsConsole = ConsoleLinks.GetSqsQueueUrl(context.Region, queueUrl);

        viewModel.Arn = attributes.GetValueOrDefault("QueueArn") ?? string.Empty;
        // The type is decided from the name, by the same rule as IsFifoName, not from an
        // attribute.
        viewModel.AddProperty("Type", IsFifoName(queueName) ? "FIFO" : "Standard");
        viewModel.AddProperty("Messages in flight", attributes.GetValueOrDefault("ApproximateNumberOfMessagesNotVisible"));
        viewModel.AddProperty("Messages delayed", attributes.GetValueOrDefault("ApproximateNumberOfMessagesDelayed"));
        viewModel.AddProperty("Visibility timeout (seconds)", attributes.GetValueOrDefault("VisibilityTimeout"));
        viewModel.AddProperty("Retention period (seconds)", attributes.GetValueOrDefault("MessageRetentionPeriod"));
        // These timestamps arrive as whole epoch seconds, while a message's SentTimestamp is in
        // milliseconds, hence the two separate helpers at the end.
        viewModel.AddProperty("Created (UTC)", FormatEpochSeconds(attributes.GetValueOrDefault("CreatedTimestamp")));
        viewModel.AddProperty("Last modified (UTC)", FormatEpochSeconds(attributes.GetValueOrDefault("LastModifiedTimestamp")));
        // The available count goes into CurrentValues, kept apart from the descriptive properties
        // above.
        viewModel.CurrentValues.Add(new AwsProperty("Messages available", attributes.GetValueOrDefault("ApproximateNumberOfMessages") ?? "-"));

        return (queueUrl, attributes);
    }

    /// <summary>
    /// What the Edit form shows for a queue is what the monitor grades that queue by: the
    /// queue's own thresholds where it has them, the account's everywhere else.
    /// </summary>
    protected void AddThresholds(AwsActionViewModel viewModel, AwsActionContext context, string queueName)
    {
        // Uses ?? without assigning, so building the form never changes the account's settings.
        var settings = context.Account.Sqs ?? new SqsConfiguration();
        // When several entries match the name and region, the first one wins.
        var specific = settings.SpecificQueues.FirstOrDefault(s => s.Matches(queueName, context.Region));

        // HasSpecificThresholds tells the form whether a queue entry exists; the description comes
        // only from that entry.
        viewModel.HasSpecificThresholds = specific is not null;
        viewModel.Description = specific?.Description ?? string.Empty;

        // Each threshold pairs the queue's own value, or null when it has none, with the account
        // default it falls back to. The dead-letter monitor gets the DeadLetter pair and no age
        // thresholds, which matches what EditThresholdsAsync reads.
        if (IsDeadLetterQueue)
        {
            viewModel.Thresholds.Add(NumberThreshold("MessageCountWarning", "Message count Warning", specific?.MessageCountWarning, settings.DeadLetterMessageCountWarning, int.MaxValue));
            viewModel.Thresholds.Add(NumberThreshold("MessageCountError", "Message count Error", specific?.MessageCountError, settings.DeadLetterMessageCountError, int.MaxValue));
        }
        else
        {
            viewModel.Thresholds.Add(NumberThreshold("MessageCountWarning", "Message count Warning", specific?.MessageCountWarning, settings.MessageCountWarning, int.MaxValue));
            viewModel.Thresholds.Add(NumberThreshold("MessageCountError", "Message count Error", specific?.MessageCountError, settings.MessageCountError, int.MaxValue));
            viewModel.Thresholds.Add(NumberThreshold("OldestMessageAgeWarningSeconds", "Oldest message age Warning (seconds)", specific?.OldestMessageAgeWarningSeconds, settings.OldestMessageAgeWarningSeconds, int.MaxValue));
            viewModel.Thresholds.Add(NumberThreshold("OldestMessageAgeErrorSeconds", "Oldest message age Error (seconds)", specific?.OldestMessageAgeErrorSeconds, settings.OldestMessageAgeErrorSeconds, int.MaxValue));
        }
    }

    /// <summary>
    /// Peeks at the messages sitting on the queue. Nothing is consumed: the messages are taken
    /// under a short visibility timeout and reappear once it runs out, so an operator looking at
    /// the queue cannot take anything away from a consumer.
    /// </summary>
    public async Task<object> GetViewMessagesViewModelAsync(string resourceName, string? applicationName, string? from, string? to, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<SqsQueueMessagesViewModel>("Messages", resourceName, context);
        viewModel.Title = ViewMessagesTitle;
        viewModel.MaxPeekedMessages = ViewMessagesMaxPeeked;
        viewModel.DefaultHours = DefaultViewMessagesHours;

        // fromUtc is the inclusive start. toDisplayed is the minute shown in the To field; its
        // exclusive end is worked out after parsing.
        DateTime? fromUtc;
        DateTime? toDisplayed;
        try
        {
            fromUtc = ParseFilterTime(from, "From");
            toDisplayed = ParseFilterTime(to, "To");

            // With neither bound given, the window is the last 24 hours ending on the current
            // minute. At 14:37:52 UTC, To is 14:37, From is 14:37 the day before, and the
            // exclusive end becomes 14:38. With only one bound given, the other end stays open.
            if (!fromUtc.HasValue && !toDisplayed.HasValue)
            {
                var now = DateTime.UtcNow;
                toDisplayed = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
                fromUtc = toDisplayed.Value.AddHours(-DefaultViewMessagesHours);
            }

            // A lifted comparison with a null side is false, so a one-sided window always passes
            // this check.
            if (fromUtc > toDisplayed)
            {
                throw new ArgumentException("The From date is after the To date.");
            }
        }
        catch (ArgumentException ex)
        {
            // Parse and order errors are shown on the view model, and no AWS call is made.
            viewModel.HasError = true;
            viewModel.ErrorMessage = ex.Message;
            return viewModel;
        }

        // Echoed back so a refresh, a PDF or a copied link shows the same window that was asked for.
        viewModel.From = fromUtc?.ToString(DateTimeInputFormat, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
        viewModel.To = toDisplayed?.ToString(DateTimeInputFormat, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;

        // Messages sent within the To minute count as well, so the exclusive bound is the next minute.
        var toExclusive = toDisplayed?.AddMinutes(1);

        await ReadLiveDataAsync(viewModel, async () =>
        {
            var sqs = ClientFactory.GetSqsClient(context.Account, context.Region);
            // Besides supplying the URL, this fills the queue's properties and console link on the
            // Messages page.
            var (queueUrl, _) = await ReadQueueAsync(viewModel, context, resourceName, cancellationToken);

            // The same message is typically handed back by several succeeding receives while it
            // is still hidden, so results are keyed by message id and counted once.
            var peeked = new Dictionary<string, Amazon.SQS.Model.Message>();
            // emptyReceives is never reset, so any two empty receives end the loop, not only two
            // in a row.
            var emptyReceives = 0;

            // The loop stops after 20 receives, at 100 distinct messages, or on the second empty
            // receive, whichever comes first. With 10 messages per receive, 20 receives return at
            // most 200 messages, duplicates included.
            for (var receives = 0; receives < 20 && peeked.Count < ViewMessagesMaxPeeked && emptyReceives < 2; receives++)
            {
                var response = await sqs.ReceiveMessageAsync(new ReceiveMessageRequest
                {
                    QueueUrl = queueUrl,
                    // A single receive returns at most 10 messages, so the request is left at the
                    // API maximum and the loop keeps asking until there is enough to show.
                    MaxNumberOfMessages = MaxMessageAttributes,
                    VisibilityTimeout = ViewMessagesVisibilityTimeoutSeconds,
                    WaitTimeSeconds = 0,
                    MessageSystemAttributeNames = ["SentTimestamp", "ApproximateReceiveCount"]
                }, cancellationToken);

                var messages = response.Messages ?? [];

                if (messages.Count == 0)
                {
                    emptyReceives++;
                }

                foreach (var message in messages)
                {
                    // A batch that would pass the cap is cut off there, so at most 100 distinct
                    // messages are kept.
                    if (peeked.Count == ViewMessagesMaxPeeked)
                    {
                        break;
                    }

                    // TryAdd keeps the first copy of a repeated message id.
                    peeked.TryAdd(message.MessageId, message);
                }
            }

            // PeekedCount is taken before the window filter, so it can be larger than the number
            // of rows listed.
            viewModel.PeekedCount = peeked.Count;
            // Rows are filtered to from inclusive and toExclusive exclusive, then sorted newest
            // first. By this point at least one bound is always set, so a message whose
            // SentTimestamp is missing or unreadable has a null Sent, fails every comparison and
            // is never listed.
            viewModel.Messages.AddRange(peeked.Values.Select(message => new
                {
                    Message = message,
                    Sent = ReadSentTime(message)
                })
                .Where(m => (!fromUtc.HasValue || m.Sent >= fromUtc) && (!toExclusive.HasValue || m.Sent < toExclusive))
                .OrderByDescending(m => m.Sent)
                .Select(m =>
                {
                    // The size column counts the UTF-8 bytes of the full body. The shown text is
                    // cut at 20000 characters with " …" appended, so a 25000-character body shows
                    // only its first 20000.
                    var body = m.Message.Body ?? string.Empty;

                    return new SqsQueueMessageRow(
                        m.Message.MessageId,
                        AgentHelper.FormatUtc(m.Sent),
                        m.Message.Attributes?.GetValueOrDefault("ApproximateReceiveCount") ?? "-",
                        System.Text.Encoding.UTF8.GetByteCount(body),
                        body.Length > ViewMessagesMaxBodyLength ? body[..ViewMessagesMaxBodyLength] + " …" : body);
                }));
        });

        return viewModel;
    }

    /// <summary>
    /// Deletes the listed messages from the queue. The messages are located again with a short
    /// visibility timeout, so only a message that is still on the queue can be deleted: a
    /// message id that no longer exists is reported back rather than silently skipped over.
    /// </summary>
    public async Task<AwsActionResult> DeleteMessagesAsync(string resourceName, string? applicationName, IReadOnlyCollection<string> messageIds, CancellationToken cancellationToken = default)
    {
        // Blank ids are dropped and the rest are trimmed; duplicates then collapse, so " a " and
        // "a" count as one id.
        var wanted = messageIds.Where(id => !string.IsNullOrWhiteSpace(id)).Select(id => id.Trim()).ToHashSet(StringComparer.Ordinal);

        if (wanted.Count == 0)
        {
            return AwsActionResult.Failed("Input data is incorrect", "No message was selected.", "No message was selected.");
        }

        // Both input checks run before any AWS call; the ceiling equals the number of messages one
        // view can list.
        if (wanted.Count > ViewMessagesMaxPeeked)
        {
            var message = $"At most {ViewMessagesMaxPeeked} messages can be deleted at a time.";
            return AwsActionResult.Failed("Input data is incorrect", message, message);
        }

        var context = ResolveContext(applicationName);

        try
        {
            var sqs = ClientFactory.GetSqsClient(context.Account, context.Region);
            var queueUrl = await GetQueueUrlAsync(sqs, resourceName, cancellationToken);

            // wanted also serves as the set still to find. Each deleted id is removed from it, and
            // whatever remains at the end is reported as missing.
            var deleted = 0;
            var emptyReceives = 0;

            // The loop stops after 30 receives, once every id is gone, or on the second empty
            // receive. A receive holding only unwanted messages does not count as empty; those
            // messages reappear when their 5-second timeout runs out.
            for (var receives = 0; receives < DeleteMessagesMaxReceives && wanted.Count > 0 && emptyReceives < 2; receives++)
            {
                var response = await sqs.ReceiveMessageAsync(new ReceiveMessageRequest
                {
                    QueueUrl = queueUrl,
                    MaxNumberOfMessages = MaxMessageAttributes,
                    VisibilityTimeout = ViewMessagesVisibilityTimeoutSeconds,
                    WaitTimeSeconds = 0
                }, cancellationToken);

                var messages = response.Messages ?? [];

                if (messages.Count == 0)
                {
                    emptyReceives++;
                    continue;
                }

                // DistinctBy keeps one entry per id if a receive returns the same message twice.
                // Batch entry ids are the positions 0 to 9 within this request, and the tuple
                // keeps the message id so that each success can be mapped back.
                var entries = messages
                    .Where(message => wanted.Contains(message.MessageId))
                    .DistinctBy(message => message.MessageId)
                    .Select((message, index) => (message.MessageId, Entry: new DeleteMessageBatchRequestEntry { Id = index.ToString(), ReceiptHandle = message.ReceiptHandle }))
                    .ToList();

                // No wanted message was in this receive, so there is nothing to delete and the
                // loop receives again.
                if (entries.Count == 0)
                {
                    continue;
                }

                var deleteResponse = await sqs.DeleteMessageBatchAsync(new DeleteMessageBatchRequest
                {
                    QueueUrl = queueUrl,
                    Entries = entries.Select(e => e.Entry).ToList()
                }, cancellationToken);

                // Each success is mapped back through its entry id. Remove returns true only the
                // first time an id is taken out, so every id is counted once. An entry that failed
                // stays in wanted and can be picked up by a later receive.
                foreach (var success in deleteResponse.Successful ?? [])
                {
                    if (wanted.Remove(entries.First(e => e.Entry.Id == success.Id).MessageId))
                    {
                        deleted++;
                    }
                }
            }

            Logger.LogInformation("Deleted {Deleted} message(s) from SQS queue '{Queue}'; {Missing} could not be found", deleted, resourceName, wanted.Count);

            if (wanted.Count == 0)
            {
                return AwsActionResult.Succeeded("Delete messages", $"{deleted} message(s) were deleted from queue '{resourceName}'");
            }

            // Example: with 5 selected and 3 deleted, the text reads "3 of 5 message(s) were
            // deleted. 2 could not be found…", and this partial outcome is returned as a failed
            // result.
            var incomplete = $"{deleted} of {deleted + wanted.Count} message(s) were deleted. {wanted.Count} could not be found on the queue: a consumer may have processed them, or another receiver is holding them right now.";

            return AwsActionResult.Failed("Delete messages Incomplete", incomplete, incomplete);
        }
        catch (OperationCanceledException)
        {
            // Cancellation passes through instead of being reported as a failed deletion.
            throw;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Deleting messages from SQS queue '{Queue}' failed", resourceName);
            return AwsActionResult.Failed("Delete messages Failed", ex.Message, ex.Message);
        }
    }

    /// <summary>
    /// The selected messages are sent as one JSON array, because one form field carries the
    /// selection; accepting a plain comma-separated id list as well keeps the call scriptable.
    /// Public static for unit testing.
    /// </summary>
    public static IReadOnlyCollection<string> ParseMessageIds(string? messageIdsJson)
    {
        // Blank input yields an empty list, which DeleteMessagesAsync reports as "No message was
        // selected."
        if (string.IsNullOrWhiteSpace(messageIdsJson))
        {
            return [];
        }

        // Any input that does not start with "[" is taken as comma-separated ids: "a, b,,c" gives
        // a, b and c.
        if (!messageIdsJson.TrimStart().StartsWith('['))
        {
            return messageIdsJson.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        try
        {
            return JsonSerializer.Deserialize<List<string>>(messageIdsJson) ?? [];
        }
        catch (JsonException)
        {
            // Malformed JSON yields an empty list, so it is reported as no selection instead of
            // being thrown.
            return [];
        }
    }

    public static DateTime? ParseFilterTime(string? value, string fieldName)
    {
        // A blank field means no bound, not an error.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // The value is URL-unescaped first, so "%3A" from a copied link reads as ":".
        // AssumeUniversal takes a value without an offset as UTC, and AdjustToUniversal converts a
        // value with an offset to UTC, so the result is always UTC.
        if (!DateTime.TryParse(Uri.UnescapeDataString(value.Trim()), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var parsed))
        {
            // GetViewMessagesViewModelAsync catches this and shows the message on the Messages
            // page.
            throw new ArgumentException($"The {fieldName} date '{value}' is not a date and time.");
        }

        return parsed;
    }

    /// <summary>
    /// SentTimestamp is epoch milliseconds. A missing or unparsable value gives null, which keeps
    /// the message out of the window filter.
    /// </summary>
    private static DateTime? ReadSentTime(Amazon.SQS.Model.Message message)
        => long.TryParse(message.Attributes?.GetValueOrDefault("SentTimestamp"), out var millisecondsUtc)
            ? DateTimeOffset.FromUnixTimeMilliseconds(millisecondsUtc).UtcDateTime
            : null;

    /// <summary>
    /// A missing or unparsable value gives an empty string, which then becomes the property's shown
    /// value.
    /// </summary>
    protected static string FormatEpochSeconds(string? epochSeconds)
        => long.TryParse(epochSeconds, out var seconds)
            ? AgentHelper.FormatUtc(DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime)
            : string.Empty;
}

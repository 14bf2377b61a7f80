/*
 * Serves the agent's SNS topic pages and actions: the topic's details, its list of subscriptions,
 * editing thresholds and publishing a test message. Each view-model builder resolves the account
 * and region for the application, creates the model, and then fills in AWS data inside a
 * ReadLiveDataAsync callback, building the topic ARN and getting an SNS client from the shared
 * factory. The edit, subscriptions and publish pages reuse the details builder through
 * AddParentDetailsAsync, so they repeat its AWS calls. Editing thresholds touches only the agent's
 * own settings. Publishing reads the topic attributes, checks and builds the request in
 * BuildPublishRequest, sends it, and turns failures into AwsActionResult values.
 */
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using MessageAttributeValue = Amazon.SimpleNotificationService.Model.MessageAttributeValue;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.Models.Actions;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.Sns;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
///     Implements the AWS SNS topic actions of the Gallerel agent: details, subscriptions, edit and publish.
/// </summary>
public class SnsTopicActionService : AwsActionServiceBase, ISnsTopicActionService
{
    /// <summary>The maximum number of subscriptions read from AWS to decide statuses and pending confirmations.</summary>
    public const int MaxListedSubscriptions = 500;

    /// <summary>The maximum number of subscriptions whose subscribe-time settings are read from AWS on the
    /// Subscriptions page. Each one needs its own <c>GetSubscriptionAttributes</c> call, and topics can have
    /// hundreds of subscriptions.</summary>
    public const int MaxDetailedSubscriptions = 100;

    /// <summary>
    /// SNS puts this literal text in the SubscriptionArn field of a subscription that is not yet
    /// confirmed. Both subscription pages compare against it, ignoring case, to decide the status.
    /// </summary>
    private const string PendingConfirmation = "PendingConfirmation";

    /// <summary>SNS accepts at most 256 KB for a single message; the message and all attributes together.</summary>
    public const int MaxMessageSizeBytes = 262144;

    /// <summary>The maximum length of a message subject in characters.</summary>
    public const int MaxSubjectLength = 100;

    public SnsTopicActionService(
        ILogger<SnsTopicActionService> logger,
        IOptionsMonitor<AgentSettingsModel> settings,
        IAwsClientFactory clientFactory,
        IAwsConsoleLinkService consoleLinks,
        ISaveProtectedSettingsService saveProtectedSettingsService)
        : base(logger, settings, clientFactory, consoleLinks, saveProtectedSettingsService)
    {
    }

    protected override string CategoryName => "SNS Topic";

    /// <summary>
    ///     Builds the model for the details page of a topic: attributes and the subscription overview, with
    ///     pending-confirmation subscriptions called out.
    /// </summary>
    public async Task<object> GetDetailsViewModelAsync(string resourceName, string? applicationName,
        CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<SnsTopicDetailsViewModel>("Details", resourceName, context);
        // Thresholds come only from the local account settings, so they are added outside the
        // live-data callback that talks to AWS.
        AddThresholds(viewModel, context, resourceName);

        await ReadLiveDataAsync(viewModel, async () =>
        {
            var sns = ClientFactory.GetSnsClient(context.Account, context.Region);
            var topicArn = await BuildArnAsync(context, "sns", resourceName, cancellationToken);
            viewModel.Arn = topicArn;
            viewModel.LinkToAwsConsole = ConsoleLinks.GetSnsTopicUrl(context.Region, topicArn);

            // The SDK can return a null attribute map, so an empty dictionary stands in. Every
            // later GetValueOrDefault then yields null instead of throwing.
            var attributes = (await sns.GetTopicAttributesAsync(new GetTopicAttributesRequest { TopicArn = topicArn }, cancellationToken)).Attributes
                ?? new Dictionary<string, string>();

            viewModel.AddProperty("Display name", attributes.GetValueOrDefault("DisplayName"));
            // A topic counts as FIFO only when the FifoTopic attribute is "true" in any letter
            // case. A missing attribute is shown as Standard.
            viewModel.AddProperty("Type", string.Equals(attributes.GetValueOrDefault("FifoTopic"), "true", StringComparison.OrdinalIgnoreCase)
                ? "FIFO"
                : "Standard");
            viewModel.AddProperty("Owner", attributes.GetValueOrDefault("Owner"));
            viewModel.AddProperty("Encryption key", attributes.GetValueOrDefault("KmsMasterKeyId"));
            // The counts are the strings AWS reports. A missing count shows as "-" instead of an
            // empty value.
            viewModel.CurrentValues.Add(new AwsProperty("Subscriptions confirmed", attributes.GetValueOrDefault("SubscriptionsConfirmed") ?? "-"));
            viewModel.CurrentValues.Add(new AwsProperty("Subscriptions pending confirmation", attributes.GetValueOrDefault("SubscriptionsPending") ?? "-"));

            // Pages are fetched until AWS returns no continuation token or the cap is reached. The
            // cap is checked only after a whole page has been appended, so the list can run past
            // MaxListedSubscriptions: 450 rows plus a page of 80 gives 530 before the loop stops.
            string? nextToken = null;
            do
            {
                var response = await sns.ListSubscriptionsByTopicAsync(new ListSubscriptionsByTopicRequest { TopicArn = topicArn, NextToken = nextToken }, cancellationToken);

                // A subscription is Pending here only when its ARN equals the pending marker.
                // Every other ARN, including an empty or null one, is shown as Confirmed.
                viewModel.Subscriptions.AddRange((response.Subscriptions ?? new List<Subscription>()).Select(subscription => new SnsSubscriptionRow(
                    subscription.Protocol ?? string.Empty,
                    subscription.Endpoint ?? string.Empty,
                    string.Equals(subscription.SubscriptionArn, PendingConfirmation, StringComparison.OrdinalIgnoreCase)
                        ? "Pending confirmation"
                        : "Confirmed")));

                nextToken = response.NextToken;
            }
            while (!string.IsNullOrEmpty(nextToken) && viewModel.Subscriptions.Count < MaxListedSubscriptions);
        });

        return viewModel;
    }

    /// <summary>Builds the edit-thresholds model with the topic details shown as context.</summary>
    public async Task<object> GetEditViewModelAsync(string resourceName, string? applicationName,
        CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<AwsActionViewModel>("Edit", resourceName, context);
        AddThresholds(viewModel, context, resourceName);

        // The details builder is passed as a delegate, so the edit page repeats all of the details
        // page's AWS reads.
        await AddParentDetailsAsync(viewModel, () => GetDetailsViewModelAsync(resourceName, applicationName, cancellationToken));

        return viewModel;
    }

    /// <summary>Saves the failed notification thresholds of the topic as a specific override.</summary>
    public async Task<AwsActionResult> EditThresholdsAsync(string resourceName, string? applicationName,
        IReadOnlyDictionary<string, string> values, string? description, bool reset,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var context = ResolveContext(applicationName);
            // If the account has no SNS section yet, one is created and attached to the account
            // here, so the override saved below has a collection to go into.
            var sns = context.Account.Sns ??= new SnsConfiguration();

            // An empty field reads as null, and null is stored as-is on the override. For the
            // order check only, a null is replaced by the account default. For example, warning 5
            // with the error left empty and a default error of 3 is checked as 5 against 3.
            var warning = ReadThreshold(values, "FailedNotificationsWarning", int.MaxValue);
            var error = ReadThreshold(values, "FailedNotificationsError", int.MaxValue);
            EnsureOrder(warning ?? sns.FailedNotificationsWarning, error ?? sns.FailedNotificationsError, "failed notifications");

            return await SaveSpecificAsync(sns.SpecificTopics, resourceName, context.Region, reset, description, specific =>
            {
                specific.FailedNotificationsWarning = warning;
                specific.FailedNotificationsError = error;
            });
        }
        catch (ArgumentException ex)
        {
            // Only ArgumentException, from reading or ordering the values, becomes a failed
            // result. Any other exception reaches the caller.
            return AwsActionResult.Failed("Bad Settings", ex.Message, ex.Message);
        }
    }

    /// <summary>
    ///     Builds the model for the subscriptions page: the full list of subscriptions and, for each one that is
    ///     confirmed, its subscribe-time settings (filter policy, dead-letter queue, raw message delivery and so
    ///     on). Attribute reads are bounded by <see cref="MaxDetailedSubscriptions" /> because each needs its own
    ///     AWS call.
    /// </summary>
    public async Task<object> GetSubscriptionsViewModelAsync(string resourceName, string? applicationName,
        CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<SnsSubscriptionsViewModel>("Subscriptions", resourceName, context);
        // The page's cap is set to the per-subscription detail limit of 100, not the 500 used on
        // the details page.
        viewModel.MaxListedSubscriptions = MaxDetailedSubscriptions;

        // The parent details run their own full subscription listing, separate from the listing
        // below.
        await AddParentDetailsAsync(viewModel, () => GetDetailsViewModelAsync(resourceName, applicationName, cancellationToken));

        await ReadLiveDataAsync(viewModel, async () =>
        {
            var sns = ClientFactory.GetSnsClient(context.Account, context.Region);
            var topicArn = await BuildArnAsync(context, "sns", resourceName, cancellationToken);
            viewModel.Arn = topicArn;
            viewModel.LinkToAwsConsole = ConsoleLinks.GetSnsTopicUrl(context.Region, topicArn);

            var subscriptions = new List<Subscription>();
            string? nextToken = null;
            do
            {
                var response = await sns.ListSubscriptionsByTopicAsync(new ListSubscriptionsByTopicRequest { TopicArn = topicArn, NextToken = nextToken }, cancellationToken);

                subscriptions.AddRange(response.Subscriptions ?? new List<Subscription>());
                nextToken = response.NextToken;
            }
            while (!string.IsNullOrEmpty(nextToken) && subscriptions.Count <= MaxDetailedSubscriptions);

            // True when more than 100 subscriptions were gathered, or when AWS still had pages
            // left.
            viewModel.IsTruncated = subscriptions.Count > MaxDetailedSubscriptions || !string.IsNullOrEmpty(nextToken);

            // Only the first 100 rows are shown and detailed, so at most 100
            // GetSubscriptionAttributes calls are made, one after another.
            foreach (var subscription in subscriptions.Take(MaxDetailedSubscriptions))
            {
                // Unlike the details page, this page treats an empty ARN as pending too, because
                // an ARN is needed both to read the settings and to derive the row id.
                var confirmed = !string.IsNullOrEmpty(subscription.SubscriptionArn)
                    && !string.Equals(subscription.SubscriptionArn, PendingConfirmation, StringComparison.OrdinalIgnoreCase);

                var details = new List<AwsProperty>(3)
                {
                    new("Endpoint", subscription.Endpoint ?? "-"),
                    new("Protocol", (subscription.Protocol ?? "-").ToUpperInvariant()),
                    new("Owner", string.IsNullOrEmpty(subscription.Owner) ? "-" : subscription.Owner),
                };

                if (confirmed)
                {
                    // The ARN goes to the front so it leads the row's details, ahead of the
                    // endpoint, protocol and owner.
                    details.Insert(0, new AwsProperty("Subscription ARN", subscription.SubscriptionArn));
                    await AddSubscriptionSettingsAsync(sns, subscription.SubscriptionArn, details, cancellationToken);
                }
                else
                {
                    // Unconfirmed subscriptions cost no AWS call; they just get this note.
                    details.Add(new AwsProperty("Settings", "Not available until the subscription is confirmed by the owner of the endpoint."));
                }

                // A confirmed row is keyed by the last ':'-separated part of its ARN. Pending rows
                // all share "-".
                viewModel.Subscriptions.Add(new SnsSubscriptionDetailRow(
                    confirmed ? AgentHelper.LastSegment(subscription.SubscriptionArn, ':') : "-",
                    subscription.Endpoint ?? string.Empty,
                    confirmed ? "Confirmed" : "Pending confirmation",
                    confirmed,
                    (subscription.Protocol ?? string.Empty).ToUpperInvariant(),
                    details));
            }
        });

        return viewModel;
    }

    /// <summary>
    ///     Adds the subscribe-time settings of a confirmed subscription: filter policy, dead-letter queue and the
    ///     other delivery attributes.
    /// </summary>
    private async Task AddSubscriptionSettingsAsync(IAmazonSimpleNotificationService sns, string subscriptionArn, List<AwsProperty> details, CancellationToken cancellationToken)
    {
        // A failure for one subscription is logged and written into that row only, and the page
        // goes on with the next one. Cancellation is rethrown so that it stops the whole page.
        try
        {
            var attributes = (await sns.GetSubscriptionAttributesAsync(new GetSubscriptionAttributesRequest { SubscriptionArn = subscriptionArn }, cancellationToken)).Attributes
                ?? new Dictionary<string, string>();

            // A missing or non-"true" value shows as Disabled or No, never as blank.
            details.Add(new AwsProperty("Raw message delivery", string.Equals(attributes.GetValueOrDefault("RawMessageDelivery"), "true", StringComparison.OrdinalIgnoreCase) ? "Enabled" : "Disabled"));
            details.Add(new AwsProperty("Confirmation was authenticated", string.Equals(attributes.GetValueOrDefault("ConfirmationWasAuthenticated"), "true", StringComparison.OrdinalIgnoreCase) ? "Yes" : "No"));
            // Optional attributes get a row only when they hold text. The filter policy and
            // redrive policy always get a row, with a readable fallback.
            AddWhenSet(details, "Filter policy scope", attributes.GetValueOrDefault("FilterPolicyScope"));
            details.Add(new AwsProperty("Filter policy", ValueOr(attributes.GetValueOrDefault("FilterPolicy"), "None: the subscription gets every message")));
            details.Add(new AwsProperty("Dead-letter queue (redrive policy)", ValueOr(attributes.GetValueOrDefault("RedrivePolicy"), "None")));
            // A delivery policy set on the subscription wins. The effective policy is shown only
            // when the subscription has none of its own.
            AddWhenSet(details, "Delivery policy", attributes.GetValueOrDefault("DeliveryPolicy") ?? attributes.GetValueOrDefault("EffectiveDeliveryPolicy"));
            AddWhenSet(details, "Subscription role", attributes.GetValueOrDefault("SubscriptionRoleArn"));
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "The settings of SNS subscription '{Subscription}' could not be read", subscriptionArn);
            details.Add(new AwsProperty("Settings", "Could not be read: " + ex.Message));
        }
    }

    /// <summary>
    /// Treats whitespace-only text the same as missing, so blank AWS values show the fallback.
    /// </summary>
    private static string ValueOr(string? value, string fallback)
    {
        return string.IsNullOrWhiteSpace(value) ? fallback : value;
    }

    /// <summary>
    /// Unlike ValueOr, this leaves out the row entirely when the value is blank.
    /// </summary>
    private static void AddWhenSet(List<AwsProperty> details, string label, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            details.Add(new AwsProperty(label, value));
        }
    }

    /// <summary>
    ///     Builds the publish model. The topic is the write target itself, so the resource and its live state
    ///     (notably whether it is a FIFO topic) are fetched here.
    /// </summary>
    public async Task<object> GetPublishViewModelAsync(string resourceName, string? applicationName,
        CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<SnsPublishViewModel>("Publish", resourceName, context);
        viewModel.MaxMessageSizeBytes = MaxMessageSizeBytes;
        // The limit of 10 attributes is only passed to the page here; BuildPublishRequest does not
        // count attributes itself.
        viewModel.MaxMessageAttributes = MessageAttributeParser.MaxMessageAttributes;
        viewModel.MaxSubjectLength = MaxSubjectLength;

        // The type is known from the topic name even when AWS can not be reached.
        viewModel.IsFifo = SnsTopicPublishSettings.From(resourceName, new Dictionary<string, string>()).IsFifo;

        await ReadLiveDataAsync(viewModel, async () =>
        {
            var sns = ClientFactory.GetSnsClient(context.Account, context.Region);
            var topicArn = await BuildArnAsync(context, "sns", resourceName, cancellationToken);
            viewModel.Arn = topicArn;
            viewModel.LinkToAwsConsole = ConsoleLinks.GetSnsTopicUrl(context.Region, topicArn);

            var attributes = (await sns.GetTopicAttributesAsync(new GetTopicAttributesRequest { TopicArn = topicArn }, cancellationToken)).Attributes
                ?? new Dictionary<string, string>();

            // This replaces the name-based guess made before the live read with one built from the
            // live attributes.
            var settings = SnsTopicPublishSettings.From(resourceName, attributes);
            viewModel.IsFifo = settings.IsFifo;
            viewModel.ContentBasedDeduplication = settings.ContentBasedDeduplication;
            viewModel.AddProperty("Type", settings.IsFifo ? "FIFO" : "Standard");
            viewModel.AddProperty("Subscriptions confirmed", attributes.GetValueOrDefault("SubscriptionsConfirmed"));

            // Deduplication is shown only for FIFO topics, the only type where the publish checks
            // use it.
            if (settings.IsFifo)
            {
                viewModel.AddProperty("Content-based deduplication", settings.ContentBasedDeduplication ? "Enabled" : "Disabled");
            }
        });

        // Unlike the subscriptions page, the parent details are added after this page's own live
        // read.
        await AddParentDetailsAsync(viewModel, () => GetDetailsViewModelAsync(resourceName, applicationName, cancellationToken));

        return viewModel;
    }

    /// <summary>
    ///     Publishes a message to the topic. The body and the attributes are validated here so that malformed
    ///     input is reported readably instead of failing inside the AWS SDK.
    /// </summary>
    public async Task<AwsActionResult> PublishAsync(string resourceName, string? applicationName, SnsPublishInput input,
        CancellationToken cancellationToken = default)
    {
        // Context resolution sits outside the try, so any exception it throws reaches the caller
        // instead of becoming a failed result.
        var context = ResolveContext(applicationName);

        try
        {
            var sns = ClientFactory.GetSnsClient(context.Account, context.Region);
            var topicArn = await BuildArnAsync(context, "sns", resourceName, cancellationToken);

            // The topic type matters for a FIFO topic: it makes a message group id mandatory.
            var attributes = (await sns.GetTopicAttributesAsync(new GetTopicAttributesRequest { TopicArn = topicArn }, cancellationToken)).Attributes
                ?? new Dictionary<string, string>();

            var settings = SnsTopicPublishSettings.From(resourceName, attributes);
            // The input is checked only after the ARN lookup and the attribute read, so a bad form
            // still costs those two AWS calls.
            var request = BuildPublishRequest(topicArn, settings, input);

            var response = await sns.PublishAsync(request, cancellationToken);

            Logger.LogInformation("Published message '{MessageId}' to SNS topic '{Topic}'", response.MessageId, resourceName);

            return AwsActionResult.Succeeded("Publish message",
                $"The message was published to topic '{resourceName}' with message id {response.MessageId}");
        }
        catch (ArgumentException ex)
        {
            // Rejections from BuildPublishRequest arrive here as ArgumentException and are shown
            // as an input problem, not as an AWS failure.
            return AwsActionResult.Failed("Input data is incorrect", ex.Message, ex.Message);
        }
        catch (OperationCanceledException)
        {
            // Rethrown before the general catch so that cancellation is not logged or reported as
            // a failed publish.
            throw;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Publishing a message to SNS topic '{Topic}' failed", resourceName);
            return AwsActionResult.Failed("Publish message Failed", ex.Message, ex.Message);
        }
    }

	/// <summary>
	///     Builds the SNS publish request and validates the input. A FIFO topic requires a message group id,
	///     and a deduplication id unless content-based deduplication is enabled.
	/// </summary>
	public static PublishRequest BuildPublishRequest(string topicArn, SnsTopicPublishSettings settings, SnsPublishInput input)
	{
		// Only null or empty is rejected. A body of just spaces is sent unchanged.
		if (string.IsNullOrEmpty(input.Message))
		{
			throw new ArgumentException("The message is required.");
		}

		var request = new PublishRequest { TopicArn = topicArn, Message = input.Message };

		// The subject is trimmed before any check, so 102 characters with one space at each end
		// passes as 100. A blank subject is left out of the request.
		var subject = input.Subject?.Trim();
		if (!string.IsNullOrEmpty(subject))
		{
			// Each character must lie between space (0x20) and tilde (0x7E). That rules out tabs,
			// line breaks and any non-ASCII letter, whatever the length.
			if (subject.Length > MaxSubjectLength || subject.Any(c => c < 0x20 || c > 0x7E))
			{
				throw new ArgumentException($"The subject can be at most {MaxSubjectLength} characters on one line, and can only hold ASCII letters, digits and punctuation.");
			}

			request.Subject = subject;
		}

		var attributes = MessageAttributeParser.Parse(input.Attributes);
		if (attributes.Count > 0)
		{
			// Attribute names are keyed by ordinal comparison, so names that differ only in case
			// stay separate. Every value is sent with the String data type.
			request.MessageAttributes = attributes.ToDictionary(
				a => a.Key,
				a => new MessageAttributeValue { DataType = "String", StringValue = a.Value },
				StringComparer.Ordinal);
		}

		// SNS measures the body and every attribute together against one 256 KB limit.
		var size = System.Text.Encoding.UTF8.GetByteCount(input.Message)
			+ attributes.Sum(a => System.Text.Encoding.UTF8.GetByteCount(a.Key) + "String".Length + System.Text.Encoding.UTF8.GetByteCount(a.Value));

		// The size counts the body's bytes plus, for each attribute, its name, the 6 characters of
		// "String" and its value; the subject is not counted. A 262140-byte body with env=prod
		// adds 3 + 6 + 4 = 13 bytes, giving 262153, which is rejected.
		if (size > MaxMessageSizeBytes)
		{
			throw new ArgumentException($"The message is {size} bytes, which is more than the {MaxMessageSizeBytes} bytes SNS accepts.");
		}

		// For a standard topic, any group id or deduplication id in the input is ignored.
		if (!settings.IsFifo)
		{
			return request;
		}

		if (string.IsNullOrWhiteSpace(input.MessageGroupId))
		{
			throw new ArgumentException("A message group id is required for a FIFO topic.");
		}

		// The group id is trimmed only after it has been found non-blank, so "  a " is sent as
		// "a".
		request.MessageGroupId = input.MessageGroupId.Trim();

		// An id the user supplies is always sent, even when content-based deduplication is on.
		// Without one, only a topic with content-based deduplication is accepted.
		if (!string.IsNullOrWhiteSpace(input.MessageDeduplicationId))
		{
			request.MessageDeduplicationId = input.MessageDeduplicationId.Trim();
		}
		else if (!settings.ContentBasedDeduplication)
		{
			throw new ArgumentException("A message deduplication id is required, because content-based deduplication is not enabled on this FIFO topic.");
		}

		return request;
	}

    /// <summary>
    /// Uses the first specific topic entry whose Matches accepts this name and region. When the
    /// account has no SNS section, a new default one is used only for display and is not attached,
    /// unlike in EditThresholdsAsync.
    /// </summary>
    private static void AddThresholds(AwsActionViewModel viewModel, AwsActionContext context, string topicName)
    {
        var defaults = context.Account.Sns ?? new SnsConfiguration();
        var specific = defaults.SpecificTopics
            .FirstOrDefault(s => s.Matches(topicName, context.Region));

        // Without a matching override, the flag is false and the description is empty.
        viewModel.HasSpecificThresholds = specific is not null;
        viewModel.Description = specific?.Description ?? string.Empty;

        // Each threshold gets the override value, which may be null, next to the account default,
        // with int.MaxValue as its upper bound.
        viewModel.Thresholds.Add(NumberThreshold("FailedNotificationsWarning", "Failed notifications Warning", specific?.FailedNotificationsWarning, defaults.FailedNotificationsWarning, int.MaxValue));
        viewModel.Thresholds.Add(NumberThreshold("FailedNotificationsError", "Failed notifications Error", specific?.FailedNotificationsError, defaults.FailedNotificationsError, int.MaxValue));
    }
}

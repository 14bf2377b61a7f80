/*
 * Collects SNS topic health for one account and region at a time. All topic pages are listed
 * first, and each topic that is not excluded gets its resolved thresholds and subscription counts.
 * A single metric fetch then fills in failed notifications for all of them, and each topic is
 * written as its own message. A failed attribute read marks only that topic as unavailable and
 * does not stop the region.
 */
using System.Threading.Channels;
using Amazon.SimpleNotificationService.Model;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring.Models;
using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.Sns;

namespace Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring;

/// <summary>
/// Monitors SNS topics. Lists topics, checks their attributes and the FailedNotifications metric,
/// and writes an <see cref="SnsTopicData"/> resource — with its findings attached — for each topic.
/// </summary>
public class AwsSnsMonitorDataCollector(
    ILogger<AwsSnsMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options,
    IAwsClientFactory clientFactory,
    IAwsActionCacheInvalidator? actionCacheInvalidator = null)
    : AwsMonitorDataCollectorBase(logger, options, clientFactory, actionCacheInvalidator)
{
    public const string MetricNamespace = "AWS/SNS";
    public const string FailedNotificationsMetric = "NumberOfNotificationsFailed";

    protected override IReadOnlyList<SourceType> SourceTypes { get; } = [SourceType.MonitoringSnsTopic];

    protected override string FamilyName => "SNS";

    protected override string CacheFamily => "sns";

    /// <summary>
    /// A null Sns section fails the property pattern, so this returns false for accounts without
    /// SNS settings instead of throwing.
    /// </summary>
    protected override bool IsEnabledFor(AccountSettings account)
    {
        return account.Sns is { Enabled: true };
    }

    protected override async Task CollectRegionAsync(
        AccountSettings account,
        string region,
        ChannelWriter<MonitorUnionType> writer,
        CollectionCycle cycle,
        CancellationToken stoppingToken)
    {
        var config = account.Sns;
        var sns = ClientFactory.GetSnsClient(account, region);

        // SNS has no DescribeTopics API, so the topics are listed and their attributes requested one by one.
        var topicArns = new List<string>();
        // A null or empty NextToken ends paging, so a response without a token leads to exactly
        // one request.
        string? nextToken = null;
        do
        {
            var response = await sns.ListTopicsAsync(new ListTopicsRequest { NextToken = nextToken }, stoppingToken);
            // A null Topics list is treated as an empty page instead of throwing.
            topicArns.AddRange(response.Topics?.Select(t => t.TopicArn) ?? []);
            nextToken = response.NextToken;
        } while (!string.IsNullOrEmpty(nextToken));

        var topics = new List<SnsTopicData>();
        foreach (var topicArn in topicArns)
        {
            // Checked once per topic because each topic costs its own attribute request, so a long
            // topic list stops promptly on shutdown.
            stoppingToken.ThrowIfCancellationRequested();

            // This short name drives exclusion, per-topic overrides, the metric dimension and the
            // metric lookup key, so all four uses must agree.
            var name = AgentHelper.LastSegment(topicArn, ':');
            if (IsExcluded(name, config.ExcludeFilters))
                continue;

            // The first per-topic entry matching both name and region wins, and with no match the
            // account-level thresholds apply. The two Warn flags always come from the account
            // level.
            var specific = config.SpecificTopics.FirstOrDefault(s => s.Matches(name, region));
            var data = new SnsTopicData
            {
                Name = name,
                AccountDisplayName = account.DisplayName,
                Region = region,
                FailedNotificationsWarning = specific?.FailedNotificationsWarning ?? config.FailedNotificationsWarning,
                FailedNotificationsError = specific?.FailedNotificationsError ?? config.FailedNotificationsError,
                WarnOnPendingConfirmation = config.WarnOnPendingConfirmation,
                WarnOnNoSubscriptions = config.WarnOnNoSubscriptions
            };

            try
            {
                var attributes = (await sns.GetTopicAttributesAsync(
                    new GetTopicAttributesRequest { TopicArn = topicArn }, stoppingToken)).Attributes ?? new Dictionary<string, string>();
                data.SubscriptionsConfirmed = AgentHelper.ParseNullableInt(attributes.GetValueOrDefault("SubscriptionsConfirmed"));
                data.SubscriptionsPending = AgentHelper.ParseNullableInt(attributes.GetValueOrDefault("SubscriptionsPending"));
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                // Only a cancellation caused by the stopping token is rethrown. Any other
                // cancellation falls through to the general handler and is recorded as an
                // unreadable topic.
                throw;
            }
            catch (Exception exception)
            {
                // The topic is still added below, so it is reported with this reason and still
                // receives its metric value.
                data.UnavailableReason = "The topic attributes could not be read: " + exception.Message;
                Logger.LogWarning(exception, "Could not read the attributes of SNS topic '{Topic}' in region '{Region}'", name, region);
            }

            topics.Add(data);
        }

        // Builds one Sum request per topic, keyed by the topic name so the result can be matched
        // back in the loop below.
        var metricRequests = topics
            .Select(t => new MetricRequest(t.Name, MetricNamespace, FailedNotificationsMetric, "Sum",
                new Dictionary<string, string> { ["TopicName"] = t.Name }))
            .ToList();
        // Fetched once for the whole region after listing ends, over the configured
        // EvaluationPeriodMinutes window.
        var metrics = await FetchMetricsAsync(ClientFactory.GetCloudWatchClient(account, region), metricRequests,
            config.EvaluationPeriodMinutes, stoppingToken);

        foreach (var topic in topics)
        {
            topic.FailedNotifications = metrics.Get(topic.Name);
            // The ??= keeps an attribute-read reason when both steps failed, so a metric error
            // shows only on topics whose attributes were read.
            topic.UnavailableReason ??= metrics.Error;

            await WriteResourceAsync(writer, new MonitorUnionType
            {
                Type = SourceType.MonitoringSnsTopic,
                SnsMonitoringType = new SnsMonitoringUnionType
                {
                    Items = [topic]
                }
            }, topic, cycle, stoppingToken);
        }
    }

    /// <summary>
    /// The sourceType argument is not read; every control message is typed as an SNS topic message.
    /// </summary>
    protected override MonitorUnionType CreateControlMessage(SourceType sourceType, bool initialCollectionComplete, ResourceKey? deleteKey)
    {
        // With a delete key, the message carries a stub holding only the key fields, with Delete
        // set. Without one, the item list is empty and the message carries only the completion
        // flag and the update interval.
        return new MonitorUnionType
        {
            Type = SourceType.MonitoringSnsTopic,
            ResourceUpdateInterval = ResourceUpdateInterval,
            SnsMonitoringType = new SnsMonitoringUnionType
            {
                InitialCollectionComplete = initialCollectionComplete,
                Delete = deleteKey != null,
                Items = deleteKey is null
                    ? []
                    : [new SnsTopicData { Name = deleteKey.Name, AccountDisplayName = deleteKey.AccountDisplayName, Region = deleteKey.Region }]
            }
        };
    }
}

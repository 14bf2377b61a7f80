/*
 * Pages through DescribeAlarms for one account and region and turns every metric and composite
 * alarm that is not excluded into a CloudWatchAlarmData. Each alarm is written to the monitoring
 * channel as its own message. The overrides plug into AwsMonitorDataCollectorBase, which supplies
 * the client factory, WriteResourceAsync and the collection cycle. This class adds the family
 * names, the per-account switch and the shape of the control messages for completion and deletion.
 * The insufficient-data policy is resolved here at collection time, so the processor only reads
 * the stored result.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring.Models;
using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.CloudWatchAlarms;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring;

/// <summary>
/// Discovers CloudWatch metric and composite alarms via DescribeAlarms per region.
/// </summary>
public class AwsCloudWatchAlarmMonitorDataCollector : AwsMonitorDataCollectorBase
{
    /// <summary>
    /// Alarm types returned by DescribeAlarms.
    /// </summary>
    public static readonly IReadOnlyList<string> AlarmTypes =
    [
        "MetricAlarm",
        "CompositeAlarm"
    ];

    /// <summary>
    /// Only the CloudWatch alarm source type is produced, both for alarm data and for control
    /// messages.
    /// </summary>
    protected override IReadOnlyList<SourceType> SourceTypes { get; } =
        [SourceType.MonitoringCloudWatchAlarm];

    public AwsCloudWatchAlarmMonitorDataCollector(
        ILogger<AwsCloudWatchAlarmMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        IAwsClientFactory clientFactory,
        IAwsActionCacheInvalidator? actionCacheInvalidator = null)
        : base(logger, options, clientFactory, actionCacheInvalidator)
    {
    }

    /// <inheritdoc />
    protected override string FamilyName => "CloudWatch Alarm";

    /// <inheritdoc />
    protected override string CacheFamily => "cloudwatchalarm";

    /// <inheritdoc />
    protected override bool IsEnabledFor(AccountSettings account) =>
        account.CloudWatchAlarms is { Enabled: true };

    /// <inheritdoc />
    protected override async Task CollectRegionAsync(
        AccountSettings account,
        string region,
        ChannelWriter<MonitorUnionType> writer,
        CollectionCycle cycle,
        CancellationToken stoppingToken)
    {
        // The null-forgiving operator relies on IsEnabledFor having required CloudWatchAlarms to
        // be present and enabled for this account.
        var config = account.CloudWatchAlarms!;
        var cloudWatch = ClientFactory.GetCloudWatchClient(account, region);

        // A null token asks for the first page, and the loop ends once AWS returns no further
        // token.
        string? nextToken = null;
        do
        {
            // Cancellation is checked before each page request, so a stop between pages never
            // starts another call.
            stoppingToken.ThrowIfCancellationRequested();

            // Both alarm types are named because DescribeAlarms returns only metric alarms when
            // AlarmTypes is omitted; 100 is the page size the API allows at most.
            var response = await cloudWatch.DescribeAlarmsAsync(
                new Amazon.CloudWatch.Model.DescribeAlarmsRequest
                {
                    AlarmTypes = AlarmTypes.ToList(),
                    MaxRecords = 100,
                    NextToken = nextToken
                }, stoppingToken);

            // Null collections count as empty, and both projections give the same tuple type so
            // they can be concatenated; metric alarms come before composite ones within a page.
            var alarms = (response.MetricAlarms ?? [])
                .Select(a => (Name: a.AlarmName, State: a.StateValue?.Value, Reason: a.StateReason,
                    a.ActionsEnabled))
                .Concat((response.CompositeAlarms ?? [])
                    .Select(a => (Name: a.AlarmName, State: a.StateValue?.Value, Reason: a.StateReason,
                        a.ActionsEnabled)));

            foreach (var (name, state, reason, actionsEnabled) in alarms)
            {
                // Excluded alarms are skipped before any data is built, so they never produce a
                // resource.
                if (IsExcluded(name, config.ExcludeFilters))
                {
                    continue;
                }

                var resourceData = CreateAlarmData(account, region, config, name, state, reason, actionsEnabled);

                // Each alarm goes out as a separate message holding a single item, not as one
                // batch per page.
                await WriteResourceAsync(
                    writer,
                    new MonitorUnionType
                    {
                        Type = SourceType.MonitoringCloudWatchAlarm,
                        CloudWatchAlarmMonitoringType = new CloudWatchAlarmMonitoringUnionType
                        {
                            Items = [resourceData]
                        }
                    },
                    resourceData,
                    cycle,
                    stoppingToken);
            }

            // An empty token ends the loop just like null does.
            nextToken = response.NextToken;
        }
        while (!string.IsNullOrEmpty(nextToken));
    }

    /// <summary>
    /// Builds the collected alarm data, resolving the insufficient-data policy (specific alarm overrides the global default)
    /// and flagging disabled alarms.
    /// </summary>
    private static CloudWatchAlarmData CreateAlarmData(
        AccountSettings account,
        string region,
        CloudWatchAlarmsConfiguration config,
        string alarmName,
        string? state,
        string? stateReason,
        bool? actionsEnabled)
    {
        // The first entry that matches both name and region wins, so the order of SpecificAlarms
        // decides overlapping matches.
        var specific = config.SpecificAlarms.FirstOrDefault(s => s.Matches(alarmName, region));
        // A missing state or reason becomes an empty string, and IsDisabled is set only when
        // ActionsEnabled is explicitly false, never when it is null. For example, a specific
        // policy of "Ok" overrides a global "Warning", while a blank specific policy falls back to
        // the global one.
        return new CloudWatchAlarmData
        {
            Name = alarmName,
            AccountDisplayName = account.DisplayName,
            Region = region,
            StateValue = state ?? string.Empty,
            StateReason = stateReason ?? string.Empty,
            IsDisabled = actionsEnabled == false,
            InsufficientDataStatus = string.IsNullOrWhiteSpace(specific?.InsufficientDataStatus)
                ? config.InsufficientDataStatus
                : specific.InsufficientDataStatus!
        };
    }

    /// <inheritdoc />
    protected override MonitorUnionType CreateControlMessage(SourceType sourceType, bool initialCollectionComplete, ResourceKey? deleteKey)
    {
        // Without a deleteKey this only reports InitialCollectionComplete with no items. With a
        // deleteKey it sets Delete and carries one item that holds only the name, account and
        // region identifying the resource.
        return new MonitorUnionType
        {
            Type = SourceType.MonitoringCloudWatchAlarm,
            ResourceUpdateInterval = ResourceUpdateInterval,
            CloudWatchAlarmMonitoringType = new CloudWatchAlarmMonitoringUnionType
            {
                InitialCollectionComplete = initialCollectionComplete,
                Delete = deleteKey is not null,
                Items = deleteKey is null
                    ? []
                    : [new CloudWatchAlarmData
                    {
                        Name = deleteKey.Name,
                        AccountDisplayName = deleteKey.AccountDisplayName,
                        Region = deleteKey.Region
                    }]
            }
        };
    }
}

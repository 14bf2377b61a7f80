/*
 * Builds the alarm views and alarm-action operations from an account's stored alarm settings and
 * live CloudWatch data. Each public method first resolves the account and region from the
 * application name. It then either fills a view model or passes a single SDK call to ExecuteAsync.
 * The details view reads the stored override, queries the alarm, and uses the live ActionsEnabled
 * flag to choose which of the enable and disable operations to offer. The history view embeds the
 * details view as its parent and pages through at most 300 history entries, 25 per page.
 */
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring;
using Gallerel.Agent.Aws.Models.Actions;
using Gallerel.Agent.Aws.Settings.CloudWatchAlarms;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Management actions for a CloudWatch alarm: details, history, and enabling or disabling its actions.
/// </summary>
public class CloudWatchAlarmActionService(
    Microsoft.Extensions.Logging.ILogger<CloudWatchAlarmActionService> logger,
    Microsoft.Extensions.Options.IOptionsMonitor<Settings.AgentSettingsModel> settings,
    IAwsClientFactory clientFactory,
    IAwsConsoleLinkService consoleLinks,
    ISaveProtectedSettingsService saveProtectedSettingsService)
    : AwsActionServiceBase(logger, settings, clientFactory, consoleLinks, saveProtectedSettingsService),
        ICloudWatchAlarmActionService
{
    /// <summary>
    /// The operation name for enabling an alarm's actions.
    /// </summary>
    public const string EnableAlarmActionsOperationName = "EnableAlarmActions";

    /// <summary>
    /// The operation name for disabling an alarm's actions.
    /// </summary>
    public const string DisableAlarmActionsOperationName = "DisableAlarmActions";

    /// <summary>
    /// How many history entries are shown on one page.
    /// </summary>
    public const int HistoryPageSize = 25;

    /// <summary>
    /// The most history entries listed.
    /// </summary>
    public const int MaxListedHistoryItems = 300;

    protected override string CategoryName => "CloudWatch Alarm";

    /// <summary>
    /// Loads the details view for an alarm: its state and configuration.
    /// </summary>
    public async Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        // Resolves the account and region once; every client call and console link below uses this
        // same context.
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<AwsActionViewModel>("Details", resourceName, context);
        viewModel.LinkToAwsConsole = ConsoleLinks.GetCloudWatchAlarmUrl(context.Region, resourceName);

        // With no alarm settings on the account, a fresh configuration supplies the defaults; it
        // is not assigned to the account, so reading stores nothing.
        var configuration = context.Account.CloudWatchAlarms ?? new CloudWatchAlarmsConfiguration();
        // Matches by alarm name and region; if several specific entries match, only the first is
        // used.
        var specific = configuration.SpecificAlarms.FirstOrDefault(s => s.Matches(resourceName, context.Region));

        // A specific entry counts as an override only when its status is not blank, so an entry
        // that only sets a description still shows the account-wide status with IsSpecific false.
        var hasInsufficientDataOverride = !string.IsNullOrWhiteSpace(specific?.InsufficientDataStatus);

        viewModel.HasSpecificThresholds = specific != null;
        viewModel.Description = specific?.Description ?? string.Empty;
        viewModel.Thresholds.Add(new AwsThreshold
        {
            Key = nameof(SpecificCloudWatchAlarm.InsufficientDataStatus),
            Label = "Status for INSUFFICIENT_DATA",
            Value = hasInsufficientDataOverride ? specific!.InsufficientDataStatus : configuration.InsufficientDataStatus,
            DefaultValue = configuration.InsufficientDataStatus,
            IsSpecific = hasInsufficientDataOverride,
        });

        // Stays null unless the live read finds the alarm; the operation checks below treat null
        // as unknown.
        bool? actionsEnabled = null;

        await ReadLiveDataAsync(viewModel, async () =>
        {
            // Queries just this alarm name with the same alarm types as the monitoring collector;
            // the response is then checked for a metric alarm first and a composite alarm second.
            var response = await ClientFactory.GetCloudWatchClient(context.Account, context.Region).DescribeAlarmsAsync(new DescribeAlarmsRequest
            {
                AlarmNames = [resourceName],
                AlarmTypes = AwsCloudWatchAlarmMonitorDataCollector.AlarmTypes.ToList(),
            }, cancellationToken);

            var metricAlarm = response.MetricAlarms?.FirstOrDefault();

            if (metricAlarm != null)
            {
                actionsEnabled = metricAlarm.ActionsEnabled;
                viewModel.Arn = metricAlarm.AlarmArn ?? string.Empty;

                viewModel.AddProperty("Type", "Metric alarm");
                viewModel.AddProperty("State", metricAlarm.StateValue?.Value);
                viewModel.AddProperty("State changed (UTC)", AgentHelper.FormatUtc(metricAlarm.StateUpdatedTimestamp));
                // An empty metric name is shown as a metric math expression; otherwise namespace
                // and metric are joined with a slash.
                viewModel.AddProperty("Metric", string.IsNullOrEmpty(metricAlarm.MetricName) ? "Metric math expression" : $"{metricAlarm.Namespace} / {metricAlarm.MetricName}");
                // Uses the extended statistic when no standard statistic is set; for example
                // Average, GreaterThanThreshold, 80, 3 and 60 give "Average GreaterThanThreshold
                // 80 for 3 period(s) of 60 second(s)".
                viewModel.AddProperty("Condition", $"{(metricAlarm.Statistic?.Value ?? metricAlarm.ExtendedStatistic)} {metricAlarm.ComparisonOperator?.Value} {metricAlarm.Threshold} for {metricAlarm.EvaluationPeriods} period(s) of {metricAlarm.Period} second(s)");
                // Only an explicit false reads as disabled; a null flag is shown as Yes.
                viewModel.AddProperty("Alarm enabled", metricAlarm.ActionsEnabled == false ? "No (its actions are disabled)" : "Yes");
                viewModel.AddProperty("Description", metricAlarm.AlarmDescription);
                viewModel.CurrentValues.Add(new AwsProperty("State reason", metricAlarm.StateReason ?? "-"));

                // Returning here keeps a metric alarm from also being checked as a composite
                // alarm.
                return;
            }

            var compositeAlarm = response.CompositeAlarms?.FirstOrDefault();

            if (compositeAlarm != null)
            {
                actionsEnabled = compositeAlarm.ActionsEnabled;
                viewModel.Arn = compositeAlarm.AlarmArn ?? string.Empty;

                viewModel.AddProperty("Type", "Composite alarm");
                viewModel.AddProperty("State", compositeAlarm.StateValue?.Value);
                viewModel.AddProperty("State changed (UTC)", AgentHelper.FormatUtc(compositeAlarm.StateUpdatedTimestamp));
                viewModel.AddProperty("Rule", compositeAlarm.AlarmRule);
                viewModel.AddProperty("Alarm enabled", compositeAlarm.ActionsEnabled == false ? "No (its actions are disabled)" : "Yes");
                viewModel.AddProperty("Description", compositeAlarm.AlarmDescription);
                viewModel.CurrentValues.Add(new AwsProperty("State reason", compositeAlarm.StateReason ?? "-"));

                return;
            }

            // Neither kind was returned; the exception is raised inside the delegate, so
            // ReadLiveDataAsync decides how the view reports it.
            throw new InvalidOperationException($"Alarm '{resourceName}' was not found in region '{context.Region}'.");
        });

        // true offers only Disable, false offers only Enable, and null, when the flag was not
        // read, offers both.
        if (actionsEnabled != true)
        {
            viewModel.Operations.Add(new AwsOperation { Name = EnableAlarmActionsOperationName, DisplayName = "Enable alarm", ConfirmMessage = "Are you sure you want to enable the actions of this alarm? It notifies and runs its actions again when its state changes.", SuccessMessage = "The alarm is enabled", Icon = "fa-bell", ButtonClass = "btn-success" });
        }

        if (actionsEnabled != false)
        {
            viewModel.Operations.Add(new AwsOperation { Name = DisableAlarmActionsOperationName, DisplayName = "Disable alarm", ConfirmMessage = "Are you sure you want to disable the actions of this alarm? It no longer notifies or runs its actions when its state changes.", SuccessMessage = "The alarm is disabled", Icon = "fa-bell-slash", ButtonClass = "btn-danger" });
        }

        return viewModel;
    }

    /// <summary>
    /// Loads one page of the alarm history.
    /// </summary>
    public async Task<object> GetHistoryViewModelAsync(string resourceName, string applicationName, int page, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        // Limits the page to 1 through 12, since 300 / 25 = 12; page 0 becomes 1 and page 20
        // becomes 12.
        page = Math.Clamp(page, 1, MaxListedHistoryItems / HistoryPageSize);

        var viewModel = CreateViewModel<CloudWatchAlarmHistoryViewModel>("History", resourceName, context);
        viewModel.LinkToAwsConsole = ConsoleLinks.GetCloudWatchAlarmUrl(context.Region, resourceName);
        viewModel.MaxListedItems = MaxListedHistoryItems;

        // The parent details come from a full GetDetailsViewModelAsync call, which makes its own
        // DescribeAlarms request before the history is read.
        await AddParentDetailsAsync(viewModel, () => GetDetailsViewModelAsync(resourceName, applicationName, cancellationToken));

        await ReadLiveDataAsync(viewModel, async () =>
        {
            var cloudWatch = ClientFactory.GetCloudWatchClient(context.Account, context.Region);
            var items = new List<AlarmHistoryItem>();
            string? nextToken = null;

            // Fetches newest first in pages of up to 100 and stops when no token is left or 300
            // entries are held, so three full pages reach the cap.
            do
            {
                var response = await cloudWatch.DescribeAlarmHistoryAsync(new DescribeAlarmHistoryRequest
                {
                    AlarmName = resourceName,
                    AlarmTypes = AwsCloudWatchAlarmMonitorDataCollector.AlarmTypes.ToList(),
                    MaxRecords = 100,
                    ScanBy = ScanBy.TimestampDescending,
                    NextToken = nextToken,
                }, cancellationToken);

                items.AddRange(response.AlarmHistoryItems ?? []);
                nextToken = response.NextToken;
            }
            while (!string.IsNullOrEmpty(nextToken) && items.Count < MaxListedHistoryItems);

            // The last request can push the list past 300, for example 250 + 100 = 350, so the
            // count and the slice below are cut to 300.
            var listedCount = Math.Min(items.Count, MaxListedHistoryItems);
            // Page 3 skips 50 entries and takes the next 25, entries 51 to 75; with only 60 listed
            // it gets the last 10.
            var pageItems = items.Take(listedCount).Skip((page - 1) * HistoryPageSize).Take(HistoryPageSize).ToList();

            viewModel.Items = pageItems.Select(item => new CloudWatchAlarmHistoryRow(
                AgentHelper.FormatUtc(item.Timestamp),
                item.HistoryItemType?.Value ?? string.Empty,
                item.HistorySummary ?? string.Empty)).ToList();
            // Pagination gets the capped total and how many rows this page actually holds.
            viewModel.Pagination = ActionPaginationHelper.Build(listedCount, page, HistoryPageSize, pageItems.Count);
        });

        // If the live read did not set pagination, an empty one with total 0 is built, so the
        // returned view always has pagination.
        viewModel.Pagination ??= ActionPaginationHelper.Build(0, page, HistoryPageSize, 0);

        return viewModel;
    }

    /// <summary>
    /// Enables the alarm's actions, so it again notifies and runs its actions when its state changes.
    /// </summary>
    public Task<AwsActionResult> EnableAlarmActionsAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);

        // ExecuteAsync gets the operation's display name, the success message and a delegate that
        // awaits the SDK request for this one alarm.
        return ExecuteAsync(
            "Enable alarm",
            $"Alarm '{resourceName}' is enabled: it notifies and runs its actions again",
            async () => await ClientFactory.GetCloudWatchClient(context.Account, context.Region).EnableAlarmActionsAsync(new EnableAlarmActionsRequest
            {
                AlarmNames = [resourceName],
            }, cancellationToken));
    }

    /// <summary>
    /// Disables the alarm's actions, so it no longer notifies or runs its actions when its state changes.
    /// </summary>
    public Task<AwsActionResult> DisableAlarmActionsAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);

        // Mirrors the enable path, sending the disable request for the same single alarm name.
        return ExecuteAsync(
            "Disable alarm",
            $"Alarm '{resourceName}' is disabled: it no longer notifies or runs its actions",
            async () => await ClientFactory.GetCloudWatchClient(context.Account, context.Region).DisableAlarmActionsAsync(new DisableAlarmActionsRequest
            {
                AlarmNames = [resourceName],
            }, cancellationToken));
    }
}

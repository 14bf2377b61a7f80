/*
 * Collects Step Functions state machine health one account and region at a time, for accounts
 * whose StepFunctions settings are enabled. CollectRegionAsync pages through every state machine
 * and drops excluded names. For each remaining machine it resolves the thresholds and queues four
 * CloudWatch Sum requests keyed by name. Only after the listing ends does one FetchMetricsAsync
 * call run over the evaluation period. Each machine is then filled from the results and written to
 * the channel as its own message. CreateControlMessage builds the matching non-data messages that
 * signal initial completion or a deletion.
 */
using Amazon.CloudWatch;
using Amazon.StepFunctions;
using Amazon.StepFunctions.Model;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.DataPipelines.StepFunctions.Monitoring.Models;
using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.Agent.Models;
using System.Threading.Channels;

namespace Gallerel.Agent.Aws.DataPipelines.StepFunctions.Monitoring;

/// <summary>
/// Periodically collects Step Functions state machine health by summing the relevant
/// CloudWatch execution metrics over the configured evaluation-period.
/// </summary>
public class AwsStepFunctionsMonitorDataCollector : AwsMonitorDataCollectorBase
{
    /// <summary>AWS/States namespace shared by Step Functions metrics.</summary>
    public const string MetricNamespace = "AWS/States";

    /// <summary>
    /// Metric names in the AWS/States namespace; the throttling metric is the singular
    /// ExecutionThrottled, unlike the other three, and the lookup keys below follow that spelling.
    /// </summary>
    private const string ExecutionsFailedMetric = "ExecutionsFailed";
    private const string ExecutionsTimedOutMetric = "ExecutionsTimedOut";
    private const string ExecutionsAbortedMetric = "ExecutionsAborted";
    private const string ExecutionThrottledMetric = "ExecutionThrottled";

    public AwsStepFunctionsMonitorDataCollector(
        ILogger<AwsStepFunctionsMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        IAwsClientFactory clientFactory,
        IAwsActionCacheInvalidator? actionCacheInvalidator = null)
        : base(logger, options, clientFactory, actionCacheInvalidator)
    { }

    /// <inheritdoc />
    protected override IReadOnlyList<SourceType> SourceTypes { get; } = [SourceType.MonitoringStepFunctionsStateMachine];

    /// <inheritdoc />
    protected override string FamilyName => "Step Functions";

    /// <inheritdoc />
    protected override string CacheFamily => "stepfunctions";

    /// <inheritdoc />
    protected override bool IsEnabledFor(AccountSettings account) =>
        account.StepFunctions is { Enabled: true };

    /// <inheritdoc />
    protected override async Task CollectRegionAsync(AccountSettings account, string region,
        ChannelWriter<MonitorUnionType> writer, CollectionCycle cycle, CancellationToken stoppingToken)
    {
        // The null-forgiving access relies on IsEnabledFor admitting only accounts whose
        // StepFunctions settings exist and are enabled.
        var config = account.StepFunctions!;
        var stepFunctions = ClientFactory.GetStepFunctionsClient(account, region);
        var stateMachines = new List<StateMachineData>();
        var metricRequests = new List<MetricRequest>();

        // Pages until a response carries no token; the null token on the first request starts the
        // listing from the beginning.
        var nextToken = (string?)null;
        do
        {
            stoppingToken.ThrowIfCancellationRequested();
            var response = await stepFunctions.ListStateMachinesAsync(new ListStateMachinesRequest
            {
                MaxResults = 1000,
                NextToken = nextToken
            }, stoppingToken);

            // A null StateMachines collection is treated as an empty page instead of throwing.
            foreach (var item in response.StateMachines ?? [])
            {
                var name = item.Name;
                if (IsExcluded(name, config.ExcludeFilters))
                {
                    continue;
                }

                // Thresholds come from the first specific entry matching this name and region,
                // otherwise from the account-level settings; for example, an account value of 5
                // with a matching entry of 2 gives 2.
                var specific = config.SpecificStateMachines.FirstOrDefault(s => s.Matches(name, region));
                stateMachines.Add(new StateMachineData
                {
                    Name = name,
                    AccountDisplayName = account.DisplayName,
                    Region = region,
                    FailedExecutionsError = specific?.FailedExecutionsError ?? config.FailedExecutionsError,
                    AbortedExecutionsWarning = specific?.AbortedExecutionsWarning ?? config.AbortedExecutionsWarning,
                    ThrottledExecutionsWarning = specific?.ThrottledExecutionsWarning ?? config.ThrottledExecutionsWarning
                });

                // Each machine gets four Sum requests on its ARN dimension, keyed by name plus
                // metric so the results can be mapped back after the single batched fetch.
                var dimensions = new Dictionary<string, string> { ["StateMachineArn"] = item.StateMachineArn! };
                metricRequests.Add(new MetricRequest(name + "|ExecutionsFailed", MetricNamespace, ExecutionsFailedMetric, "Sum", dimensions));
                metricRequests.Add(new MetricRequest(name + "|ExecutionsTimedOut", MetricNamespace, ExecutionsTimedOutMetric, "Sum", dimensions));
                metricRequests.Add(new MetricRequest(name + "|ExecutionsAborted", MetricNamespace, ExecutionsAbortedMetric, "Sum", dimensions));
                metricRequests.Add(new MetricRequest(name + "|ExecutionThrottled", MetricNamespace, ExecutionThrottledMetric, "Sum", dimensions));
            }

            nextToken = response.NextToken;
        }
        while (!string.IsNullOrEmpty(nextToken));

        // One fetch covers every machine in the region over EvaluationPeriodMinutes, so no
        // resource is written until the whole listing has finished.
        var metrics = await FetchMetricsAsync(ClientFactory.GetCloudWatchClient(account, region), metricRequests,
            config.EvaluationPeriodMinutes, stoppingToken);
        foreach (var stateMachine in stateMachines)
        {
            // These keys must equal the ones used when the requests were built, including the
            // singular ExecutionThrottled suffix.
            stateMachine.ExecutionsFailed = metrics.Get(stateMachine.Name + "|ExecutionsFailed");
            stateMachine.ExecutionsTimedOut = metrics.Get(stateMachine.Name + "|ExecutionsTimedOut");
            stateMachine.ExecutionsAborted = metrics.Get(stateMachine.Name + "|ExecutionsAborted");
            stateMachine.ExecutionsThrottled = metrics.Get(stateMachine.Name + "|ExecutionThrottled");
            // A fetch error belongs to the whole batch, so it is recorded on every machine in the
            // region.
            stateMachine.UnavailableReason = metrics.Error;

            // Each machine is sent as its own message holding a single item.
            await WriteResourceAsync(writer, new MonitorUnionType
            {
                Type = SourceType.MonitoringStepFunctionsStateMachine,
                StepFunctionsMonitoringType = new StepFunctionsMonitoringUnionType { Items = [stateMachine] }
            }, stateMachine, cycle, stoppingToken);
        }
    }

    /// <inheritdoc />
    protected override MonitorUnionType CreateControlMessage(SourceType sourceType,
        bool initialCollectionComplete, ResourceKey? deleteKey) => new()
    {
        Type = SourceType.MonitoringStepFunctionsStateMachine,
        ResourceUpdateInterval = ResourceUpdateInterval,
        StepFunctionsMonitoringType = new StepFunctionsMonitoringUnionType
        {
            InitialCollectionComplete = initialCollectionComplete,
            Delete = deleteKey is not null,
            Items = deleteKey is not null
                ? [new StateMachineData { Name = deleteKey.Name, AccountDisplayName = deleteKey.AccountDisplayName, Region = deleteKey.Region }]
                : []
        }
    };
}

/*
 * Collects Lambda function health for each account and region. Functions are paged, and each one
 * that is not excluded gets resolved thresholds, its configuration and five queued metric requests
 * while paging continues. One metric fetch then serves every function in the region, and results
 * are matched back by composite keys. Each function is written as its own message, and a failed
 * configuration read marks only that function as unavailable.
 */
using System.Threading.Channels;
using Amazon.Lambda.Model;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring.Models;
using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.Lambda;

namespace Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring;

/// <summary>
/// Monitors AWS Lambda functions. Lists the functions, reads each function's configuration and the
/// invocation, error, throttle, dead-letter and duration metrics, and writes a <see cref="LambdaFunctionData"/>
/// resource — with its findings attached — for each function.
/// </summary>
public class AwsLambdaMonitorDataCollector(
    ILogger<AwsLambdaMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options,
    IAwsClientFactory clientFactory,
    IAwsActionCacheInvalidator? actionCacheInvalidator = null)
    : AwsMonitorDataCollectorBase(logger, options, clientFactory, actionCacheInvalidator)
{
    public const string MetricNamespace = "AWS/Lambda";
    /// <summary>
    /// CloudWatch metric names in the AWS/Lambda namespace; Duration is reported in milliseconds.
    /// </summary>
    private const string InvocationsMetric = "Invocations";
    private const string ErrorsMetric = "Errors";
    private const string ThrottlesMetric = "Throttles";
    private const string DeadLetterErrorsMetric = "DeadLetterErrors";
    private const string DurationMetric = "Duration";

    protected override IReadOnlyList<SourceType> SourceTypes { get; } = [SourceType.MonitoringLambdaFunction];

    protected override string FamilyName => "Lambda";

    protected override string CacheFamily => "lambda";

    protected override bool IsEnabledFor(AccountSettings account)
    {
        // A null Lambda section fails the property pattern, so this returns false instead of
        // throwing.
        return account.Lambda is { Enabled: true };
    }

    protected override async Task CollectRegionAsync(
        AccountSettings account,
        string region,
        ChannelWriter<MonitorUnionType> writer,
        CollectionCycle cycle,
        CancellationToken stoppingToken)
    {
        var config = account.Lambda;
        var lambda = ClientFactory.GetLambdaClient(account, region);

        var functions = new List<LambdaFunctionData>();
        var metricRequests = new List<MetricRequest>();

        string? marker = null;
        do
        {
            // Checked once per page; the calls inside the page observe the token through their own
            // arguments.
            stoppingToken.ThrowIfCancellationRequested();
            var response = await lambda.ListFunctionsAsync(new ListFunctionsRequest { Marker = marker }, stoppingToken);

            // A null Functions list is treated as an empty page.
            foreach (var function in response.Functions ?? [])
            {
                var name = function.FunctionName;
                if (IsExcluded(name, config.ExcludeFilters))
                    continue;

                // The first entry matching both name and region supplies per-function thresholds;
                // otherwise the account-level values apply.
                var specific = config.SpecificFunctions.FirstOrDefault(s => s.Matches(name, region));
                // TimeoutSeconds starts from the listing value, or 0 when that is absent, so it
                // has a value even if the configuration read below fails.
                var data = new LambdaFunctionData
                {
                    Name = name,
                    AccountDisplayName = account.DisplayName,
                    Region = region,
                    TimeoutSeconds = function.Timeout ?? 0,
                    ErrorsWarning = specific?.ErrorsWarning ?? config.ErrorsWarning,
                    ErrorsError = specific?.ErrorsError ?? config.ErrorsError,
                    ThrottlesWarning = specific?.ThrottlesWarning ?? config.ThrottlesWarning,
                    DeadLetterErrorsWarning = specific?.DeadLetterErrorsWarning ?? config.DeadLetterErrorsWarning,
                    DurationWarningPercentOfTimeout = specific?.DurationWarningPercentOfTimeout ?? config.DurationWarningPercentOfTimeout
                };

                try
                {
                    var configuration = await lambda.GetFunctionConfigurationAsync(
                        new GetFunctionConfigurationRequest { FunctionName = name }, stoppingToken);
                    // Absent state and update fields become empty strings rather than null.
                    data.State = configuration.State?.Value ?? string.Empty;
                    data.StateReason = configuration.StateReason ?? string.Empty;
                    data.LastUpdateStatus = configuration.LastUpdateStatus?.Value ?? string.Empty;
                    data.LastUpdateStatusReason = configuration.LastUpdateStatusReason ?? string.Empty;
                    // The configuration's timeout replaces the listing value only when it is
                    // present.
                    data.TimeoutSeconds = configuration.Timeout ?? data.TimeoutSeconds;
                }
                catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                {
                    // Only a cancellation from the stopping token is rethrown. Every other
                    // failure, including an unrelated cancellation, is recorded on the function.
                    throw;
                }
                catch (Exception exception)
                {
                    data.UnavailableReason = "The function configuration could not be read: " + exception.Message;
                    Logger.LogWarning(exception, "Could not read the configuration of Lambda function '{Function}' in region '{Region}'", name, region);
                }

                // Added even after a failed configuration read, so the function is still reported
                // and still gets its metric requests.
                functions.Add(data);

                // One dimensions dictionary is shared by all five requests for this function.
                var dimensions = new Dictionary<string, string> { ["FunctionName"] = name };
                // Keys take the form of the name, a '|' and the metric, for example
                // 'orders|Errors'. They must match the lookups below exactly.
                metricRequests.Add(new MetricRequest(name + "|Invocations", MetricNamespace, InvocationsMetric, "Sum", dimensions));
                metricRequests.Add(new MetricRequest(name + "|Errors", MetricNamespace, ErrorsMetric, "Sum", dimensions));
                metricRequests.Add(new MetricRequest(name + "|Throttles", MetricNamespace, ThrottlesMetric, "Sum", dimensions));
                metricRequests.Add(new MetricRequest(name + "|DeadLetterErrors", MetricNamespace, DeadLetterErrorsMetric, "Sum", dimensions));
                // Duration asks for the Maximum rather than the Sum, so it holds the longest
                // single run in the window. On this millisecond scale, a 30-second timeout
                // corresponds to 30,000 ms.
                metricRequests.Add(new MetricRequest(name + "|Duration", MetricNamespace, DurationMetric, "Maximum", dimensions));
            }

            // A null or empty NextMarker ends paging.
            marker = response.NextMarker;
        } while (!string.IsNullOrEmpty(marker));

        // A single fetch over the configured EvaluationPeriodMinutes window covers every function
        // in the region.
        var metrics = await FetchMetricsAsync(ClientFactory.GetCloudWatchClient(account, region), metricRequests,
            config.EvaluationPeriodMinutes, stoppingToken);

        foreach (var function in functions)
        {
            function.Invocations = metrics.Get(function.Name + "|Invocations");
            function.Errors = metrics.Get(function.Name + "|Errors");
            function.Throttles = metrics.Get(function.Name + "|Throttles");
            function.DeadLetterErrors = metrics.Get(function.Name + "|DeadLetterErrors");
            function.MaxDurationMilliseconds = metrics.Get(function.Name + "|Duration");
            // The ??= keeps a configuration-read reason in preference to a metric error.
            function.UnavailableReason ??= metrics.Error;

            // Each function is sent as its own message with a one-item list.
            await WriteResourceAsync(writer, new MonitorUnionType
            {
                Type = SourceType.MonitoringLambdaFunction,
                LambdaMonitoringType = new LambdaMonitoringUnionType
                {
                    Items = [function]
                }
            }, function, cycle, stoppingToken);
        }
    }

    /// <summary>
    /// The sourceType argument is not read; every control message is typed as a Lambda function
    /// message.
    /// </summary>
    protected override MonitorUnionType CreateControlMessage(SourceType sourceType, bool initialCollectionComplete, ResourceKey? deleteKey)
    {
        // With a delete key, the single item is a stub carrying only the name, account and region.
        // Without one, the list is empty and the message carries only the completion flag and the
        // update interval.
        return new MonitorUnionType
        {
            Type = SourceType.MonitoringLambdaFunction,
            ResourceUpdateInterval = ResourceUpdateInterval,
            LambdaMonitoringType = new LambdaMonitoringUnionType
            {
                InitialCollectionComplete = initialCollectionComplete,
                Delete = deleteKey != null,
                Items = deleteKey is null
                    ? []
                    : [new LambdaFunctionData { Name = deleteKey.Name, AccountDisplayName = deleteKey.AccountDisplayName, Region = deleteKey.Region }]
            }
        };
    }
}

/*
 * Streams discovered cloud resources into a channel writer, one account and region at a time, and
 * tracks how many consecutive collection calls each resource has gone unseen. Each GetDataAsync
 * call builds a fresh CollectionCycle that collects seen keys and failed scopes. Derived
 * collectors write through WriteResourceAsync so those keys are recorded. After the call, the
 * first completed call announces every source type, and later calls send deletions for resources
 * missing for DELETION_THRESHOLD calls, skipping any key whose account or region failed in that
 * call. FetchMetricsAsync reads CloudWatch values in batches and reduces each request to a single
 * number.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.Base;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Aws.DataPipelines;

/// <summary>
/// Shared data-collector pattern for the AWS monitoring agent: configuration from IOptions,
/// scope-aware deletion detection that spares failed accounts and regions, and CloudWatch
/// metric retrieval.
/// </summary>
public abstract class AwsMonitorDataCollectorBase : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    /// <summary>Number of consecutive cycles a resource may go unseen before being deleted.</summary>
    public const int DELETION_THRESHOLD = 3;

    /// <summary>Maximum metric queries per CloudWatch GetMetricData call.</summary>
    public const int MaxMetricQueriesPerCall = 500;

    /// <summary>
    /// Joins the parts of a resource key and of a failed-scope key; ResourceKey.TryParse splits on
    /// the same text, so the two must stay in step.
    /// </summary>
    private const string KeySeparator = ">>>";

    /// <summary>
    /// Optional; when null, Reload skips cache invalidation.
    /// </summary>
    private readonly IAwsActionCacheInvalidator? _actionCacheInvalidator;
    /// <summary>
    /// Maps each resource key string to the number of consecutive calls it went unseen: reset to 0
    /// whenever the resource is written, incremented by ProcessMissingResourcesAsync, and removed
    /// once its deletion message is written.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _lastSeenResources = new();

    /// <summary>
    /// False until the first call that was not cancelled finishes; it decides whether the finally
    /// block announces source types or runs deletion detection.
    /// </summary>
    private bool _initialCollectionComplete = false;

    /// <summary>
    /// Card family name (e.g. "SQS queues") used in log messages.
    /// </summary>
    protected abstract string FamilyName { get; }

    /// <summary>
    /// Family discriminator used to invalidate cached card action sets, e.g. "Queue";
    /// null for families without cached actions (log groups).
    /// </summary>
    protected abstract string? CacheFamily { get; }

    /// <summary>
    /// The card source types handled by this collector; one control message per source type
    /// is sent when the initial collection cycle completes.
    /// </summary>
    protected abstract IReadOnlyList<SourceType> SourceTypes { get; }

    /// <summary>
    /// True when this collector is enabled for the supplied monitored account.
    /// </summary>
    protected abstract bool IsEnabledFor(AccountSettings account);

    /// <summary>
    /// Collects one region of one account: discovers resources, writes control and resource
    /// messages (via WriteResourceAsync), and fetches metrics where relevant.
    /// </summary>
    protected abstract Task CollectRegionAsync(AccountSettings account, string region, ChannelWriter<MonitorUnionType> writer,
        CollectionCycle cycle, CancellationToken stoppingToken);

    /// <summary>
    /// Creates the control message that announces a source type, or deletes a single
    /// discovered resource when deleteKey is supplied.
    /// </summary>
    protected abstract MonitorUnionType CreateControlMessage(SourceType sourceType, bool initialCollectionComplete, ResourceKey? deleteKey);

    protected ILogger Logger { get; }

    protected IAwsClientFactory ClientFactory { get; }

    protected AwsRegionResolver RegionResolver { get; }

    protected Monitoring MonitoringConfig { get; private set; }

    /// <summary>
    /// Computed on each read, so after Reload it follows the new IntervalInSeconds, e.g. 300 gives
    /// five minutes.
    /// </summary>
    protected TimeSpan ResourceUpdateInterval => TimeSpan.FromSeconds(MonitoringConfig.IntervalInSeconds);

    protected AwsMonitorDataCollectorBase(
        ILogger logger,
        IOptions<AgentSettingsModel> options,
        IAwsClientFactory clientFactory,
        IAwsActionCacheInvalidator? actionCacheInvalidator)
    {
        Logger = logger;
        ClientFactory = clientFactory;
        RegionResolver = new AwsRegionResolver(clientFactory);
        _actionCacheInvalidator = actionCacheInvalidator;
        // Read once here; Reload replaces it, and GetDataAsync reads the current value at the
        // start of each call.
        MonitoringConfig = options.Value.Monitoring;
    }

    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // A new cycle per call, so seen keys and failed scopes never carry over between calls.
        var cycle = new CollectionCycle();

        try
        {
            try
            {
                // The Enabled flag filters accounts here, and CollectAccountAsync filters again
                // through the collector-specific IsEnabledFor.
                foreach (var account in MonitoringConfig.Accounts.Where(a => a.Enabled))
                {
                    await CollectAccountAsync(account, writer, cycle, stoppingToken);
                }

                return true;
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                // Cancellation during shutdown propagates, while any other error only turns the
                // result into false.
                throw;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "An error occurred while collecting AWS {Family} data.", FamilyName);
                return false;
            }
        }
        finally
        {
            // Runs even when collection threw, so a failed call still completes the first-call
            // announcement or the deletion pass; when cancellation was requested, both are
            // skipped.
            if (!stoppingToken.IsCancellationRequested)
            {
                // On the first call no deletion pass runs, because no counters exist yet beyond
                // those just set to 0.
                if (!_initialCollectionComplete)
                {
                    foreach (var sourceType in SourceTypes)
                    {
                        // Passing true and no delete key marks the announcement for one source
                        // type.
                        await writer.WriteAsync(CreateControlMessage(sourceType, true, null), stoppingToken);
                    }

                    // Set even if the collection failed, so the announcement is sent only once for
                    // the life of this instance.
                    _initialCollectionComplete = true;
                    Logger.LogInformation("Initial collection cycle for AWS {Family} monitoring completed.", FamilyName);
                }
                else
                {
                    await ProcessMissingResourcesAsync(writer, cycle, stoppingToken);
                }
            }
        }
    }

    protected virtual async Task CollectAccountAsync(AccountSettings account, ChannelWriter<MonitorUnionType> writer,
        CollectionCycle cycle, CancellationToken stoppingToken)
    {
        if (!IsEnabledFor(account))
        {
            return;
        }

        // Regions are resolved for each account on every call; Reload resets the resolver.
        var resolution = await RegionResolver.ResolveAsync(account, stoppingToken);
        if (resolution.Error is not null)
        {
            // The regions (and therefore the resources) of this account could not be
            // determined this cycle: exempt its cards from deletion detection.
            cycle.MarkAccountFailed(account.DisplayName);
            Logger.LogWarning("AWS {Family}: the regions of account '{Account}' could not be discovered: {Reason}",
                FamilyName, account.DisplayName, resolution.Error);
            return;
        }

        foreach (var region in resolution.Regions)
        {
            try
            {
                // Checked before each region, so cancellation stops the loop even if a region
                // returns without observing the token.
                stoppingToken.ThrowIfCancellationRequested();
                await CollectRegionAsync(account, region, writer, cycle, stoppingToken);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Scope-aware deletion exemption: a failed region's cards are not deleted.
                cycle.MarkScopeFailed(account.DisplayName, region);
                Logger.LogError(ex, "Error collecting AWS {Family} data for account '{Account}' in region '{Region}'",
                    FamilyName, account.DisplayName, region);
            }
        }
    }

    /// <summary>
    /// Sets the refresh interval and writes a resource message, recording the
    /// resource in the cycle and the consecutive-unseen tracker.
    /// </summary>
    protected async Task WriteResourceAsync(ChannelWriter<MonitorUnionType> writer, MonitorUnionType message, AwsResourceData data,
        CollectionCycle cycle, CancellationToken stoppingToken)
    {
        // The interval is stamped on every resource message, so a Reload changes it from the next
        // write.
        message.ResourceUpdateInterval = ResourceUpdateInterval;
        await writer.WriteAsync(message, stoppingToken);

        // The key combines the message type, account, region and name, e.g.
        // "Queue>>>Prod>>>us-east-1>>>orders" when the type formats as Queue. Names must be stable
        // between calls or the resource will look missing.
        var key = new ResourceKey(message.Type, data.AccountDisplayName, data.Region, data.Name).ToString();
        // Marking the cycle keeps this key out of this call's deletion pass, and resetting the
        // count to 0 restarts the three-call countdown.
        cycle.MarkSeen(key);
        _lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0);
    }

    public bool IsExcluded(string resourceName, IEnumerable<ExcludeFilter> excludeFilters)
    {
        // Delegates to the shared helper, passing this collector's logger.
        return AgentHelper.IsExcluded(resourceName, excludeFilters, Logger);
    }

    /// <summary>
    /// Retrieves metric values from CloudWatch GetMetricData (max across the evaluation window,
    /// sum for the Sum statistic). A failure stops the retrieval and is reported in the
    /// result's Error; the affected cards simply keep their previous status.
    /// </summary>
    public async Task<MetricFetchResult> FetchMetricsAsync(IAmazonCloudWatch cloudWatch, IReadOnlyList<MetricRequest> requests,
        int evaluationPeriodMinutes, CancellationToken stoppingToken)
    {
        var result = new MetricFetchResult();
        if (requests.Count == 0)
        {
            // No requests means no CloudWatch call and an empty result with no Error.
            return result;
        }

        // A window of 0 or a negative number becomes 1 minute, so the query always spans at least
        // one 60-second period.
        int minutes = Math.Max(1, evaluationPeriodMinutes);
        var endTime = DateTime.UtcNow;
        // The same window is used for every batch and page.
        var startTime = endTime.AddMinutes(-minutes);

        try
        {
            // Requests are sent in slices of 500. For example, 1200 requests give three batches at
            // offsets 0, 500 and 1000, and the last batch holds 200.
            for (int offset = 0; offset < requests.Count; offset += MaxMetricQueriesPerCall)
            {
                var batch = requests.Skip(offset).Take(MaxMetricQueriesPerCall).ToList();
                // Ids are "m" plus the position within the batch, restarting at m0 for each batch,
                // so the id maps a result back to batch[index].
                var queries = batch.Select((request, index) => new MetricDataQuery
                {
                    Id = $"m{index}",
                    ReturnData = true,
                    MetricStat = new MetricStat
                    {
                        Period = 60,
                        Stat = request.Statistic,
                        Metric = new Metric
                        {
                            Namespace = request.Namespace,
                            MetricName = request.MetricName,
                            Dimensions = request.Dimensions.Select(d => new Dimension { Name = d.Key, Value = d.Value }).ToList()
                        }
                    }
                }).ToList();

                // Keyed by position in the batch; pages of the same query append to one list.
                var values = new Dictionary<int, List<double>>();
                string? nextToken = null;
                do
                {
                    // The same queries are sent again with the page token until CloudWatch returns
                    // no NextToken.
                    var response = await cloudWatch.GetMetricDataAsync(new GetMetricDataRequest
                    {
                        StartTime = startTime,
                        EndTime = endTime,
                        MetricDataQueries = queries,
                        NextToken = nextToken
                    }, stoppingToken);

                    foreach (var metricResult in response.MetricDataResults ?? new List<MetricDataResult>())
                    {
                        // Strips the leading "m" to recover the batch position; results with ids
                        // that do not fit this form are ignored.
                        if (metricResult.Id is { Length: > 1 } id && int.TryParse(id.AsSpan(1), out var index))
                        {
                            if (!values.TryGetValue(index, out var list))
                            {
                                values[index] = list = new List<double>();
                            }

                            list.AddRange(metricResult.Values ?? new List<double>());
                        }
                    }

                    nextToken = response.NextToken;
                }
                while (!string.IsNullOrEmpty(nextToken));

                for (int i = 0; i < batch.Count; i++)
                {
                    var request = batch[i];
                    values.TryGetValue(i, out var metricValues);

                    // Sum is compared as an exact, case-sensitive string. A Sum request with no
                    // datapoints is set to 0, while another statistic with no values leaves the
                    // key unset.
                    if (request.Statistic == "Sum")
                    {
                        result.Set(request.Key, metricValues is null ? 0d : metricValues.Sum());
                    }
                    else if (metricValues is { Count: > 0 })
                    {
                        // For other statistics, the highest per-minute value in the window is
                        // kept, e.g. values 3, 7 and 5 give 7.
                        result.Set(request.Key, metricValues.Max());
                    }
                }
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Could not read CloudWatch metrics for AWS {Family}", FamilyName);
            // The fresh result drops values from batches that had already succeeded, so callers
            // see either a complete set or only the Error.
            return new MetricFetchResult { Error = $"CloudWatch metrics could not be read: {ex.Message}" };
        }

        return result;
    }

    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        MonitoringConfig = settings.Monitoring;
        // Resetting the resolver makes regions be resolved again under the new account settings.
        RegionResolver.Reset();
        // CacheFamily is passed as given, including null for families without cached actions.
        _actionCacheInvalidator?.InvalidateCategoryFamilies([CacheFamily]);
        Logger.LogInformation("AWS {Family} monitor data collector configuration reloaded.", FamilyName);
    }

    public void ResetLastProcessedTimeForConfiguration(Guid id)
    {
    }

    private async Task ProcessMissingResourcesAsync(ChannelWriter<MonitorUnionType> writer, CollectionCycle cycle, CancellationToken stoppingToken)
    {
        // ToArray takes a snapshot, so entries can be updated or removed during the loop.
        foreach (var kvp in _lastSeenResources.ToArray())
        {
            var key = kvp.Key;

            // Keys that were seen this call, that fail to parse, or that belong to a failed
            // account or region keep their count unchanged.
            if (cycle.WasSeen(key) ||
                !ResourceKey.TryParse(key, out var resourceKey) ||
                // Scope-aware deletion refresh exemption: the resource is in an unavailable
                // account/region scope - its entries are not refreshed, not deleted.
                cycle.IsScopeFailed(resourceKey.AccountDisplayName, resourceKey.Region))
            {
                continue;
            }

            // Counts rise by one per call without a sighting. A resource last written at call N
            // reaches 1, 2 and then 3 at call N+3, when the deletion is sent.
            int unseenCount = _lastSeenResources.AddOrUpdate(key, 1, (_, oldCount) => oldCount + 1);

            if (unseenCount >= DELETION_THRESHOLD)
            {
                try
                {
                    Logger.LogInformation("AWS {Family}: resource '{Key}' not seen for {Cycles} cycles, sending deletion",
                        FamilyName, key, unseenCount);

                    // Passing false with the parsed key turns the control message into a
                    // single-resource deletion.
                    var message = CreateControlMessage(resourceKey.SourceType, false, resourceKey);
                    message.ResourceUpdateInterval = ResourceUpdateInterval;
                    await writer.WriteAsync(message, stoppingToken);

                    // The entry is removed only after the write succeeds. If the write throws, the
                    // entry stays and the deletion is tried again on the next call with a higher
                    // count.
                    _lastSeenResources.TryRemove(key, out _);
                }
                catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "AWS {Family}: error processing deletion for '{Key}'", FamilyName, key);
                }
            }
        }
    }

    /// <summary>
    /// Structured resource identity used by the deletion tracker and the per-cycle seen set.
    /// </summary>
    protected sealed record ResourceKey(SourceType SourceType, string AccountDisplayName, string Region, string Name)
    {
        public override string ToString()
        {
            // The four parts are joined in a fixed order: source type, account, region and name.
            return string.Join(KeySeparator, SourceType, AccountDisplayName, Region, Name);
        }

        public static bool TryParse(string key, out ResourceKey resourceKey)
        {
            // With the limit of 4, any separator inside the name stays in the last part, so names
            // round-trip. A key needs all four parts and a known SourceType name to parse.
            var parts = key.Split(KeySeparator, 4);
            if (parts.Length == 4 && Enum.TryParse<SourceType>(parts[0], out var sourceType))
            {
                resourceKey = new ResourceKey(sourceType, parts[1], parts[2], parts[3]);
                return true;
            }

            // On failure, the out value holds MonitoringAccount and empty strings, so callers must
            // check the return value before using it.
            resourceKey = new ResourceKey(SourceType.MonitoringAccount, string.Empty, string.Empty, string.Empty);
            return false;
        }
    }

    /// <summary>
    /// Per-cycle bookkeeping shared by all account/region tasks: the resources observed and
    /// the scopes that failed discovery (deletion refresh exemption).
    /// </summary>
    protected sealed class CollectionCycle
    {
        /// <summary>
        /// Uses the default, case-sensitive comparer, so seen keys must match exactly, while both
        /// failure sets ignore case.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _seen = new();
        private readonly ConcurrentDictionary<string, bool> _failedScopes = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// A whole account recorded here exempts every one of its regions.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _failedAccounts = new(StringComparer.OrdinalIgnoreCase);

        public void MarkSeen(string key) => _seen[key] = true;

        public bool WasSeen(string key) => _seen.ContainsKey(key);

        public void MarkScopeFailed(string accountDisplayName, string region) =>
            _failedScopes[accountDisplayName + KeySeparator + region] = true;

        public void MarkAccountFailed(string accountDisplayName) => _failedAccounts[accountDisplayName] = true;

        /// <summary>
        /// Returns true when the whole account failed or when this exact account-and-region pair
        /// failed.
        /// </summary>
        public bool IsScopeFailed(string accountDisplayName, string region) =>
            _failedAccounts.ContainsKey(accountDisplayName) ||
            _failedScopes.ContainsKey(accountDisplayName + KeySeparator + region);
    }
}

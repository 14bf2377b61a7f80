/*
 * Builds one AccountData resource per configured AWS account and writes it to the monitor channel.
 * It first resolves the account's regions. It then calls STS GetCallerIdentity in every region,
 * keeping the first account id returned and recording each region that fails. The whole account
 * goes out as a single message through WriteResourceAsync, so the per-region hook does nothing.
 * The remaining overrides give AwsMonitorDataCollectorBase this family's names and the shape of
 * its control and delete messages.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;
using Gallerel.Agent.Aws.DataPipelines.Account.Monitoring.Models;
using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Settings;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Aws.DataPipelines.Account.Monitoring;

/// <summary>
/// Monitors the sign-in and region reachability of the configured AWS accounts, and discovers the set of
/// enabled regions per account.
/// </summary>
public class AwsAccountMonitorDataCollector(
    ILogger<AwsAccountMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options,
    IAwsClientFactory clientFactory,
    IAwsActionCacheInvalidator? actionCacheInvalidator = null
) : AwsMonitorDataCollectorBase(logger, options, clientFactory, actionCacheInvalidator)
{
    protected override IReadOnlyList<SourceType> SourceTypes { get; } = [SourceType.MonitoringAccount];

    protected override string FamilyName => "Account";

    protected override string CacheFamily => "account";

    /// <summary>
    /// Every account is monitored, whatever its other settings.
    /// </summary>
    protected override bool IsEnabledFor(AccountSettings account) => true;

    protected override async Task CollectAccountAsync(
        AccountSettings account,
        ChannelWriter<MonitorUnionType> writer,
        CollectionCycle cycle,
        CancellationToken stoppingToken)
    {
        // With no error and zero regions, NoRegionsConfigured becomes true, the loop below is
        // skipped and CallerAccountId stays null.
        var regions = await RegionResolver.ResolveAsync(account, stoppingToken);

        // The configured id is trimmed so that " 123 " matches "123" in the processor's ordinal
        // comparison; a null id becomes empty, which turns that check off.
        var data = new AccountData
        {
            Name = account.DisplayName,
            AccountDisplayName = account.DisplayName,
            Region = "global",
            ConfiguredAccountId = account.AccountId?.Trim() ?? string.Empty,
            RegionDiscoveryError = regions.Error,
            NoRegionsConfigured = regions.Error == null && regions.Regions.Count == 0,
            CheckedRegionCount = regions.Regions.Count
        };

        if (regions.Error != null)
        {
            Logger.LogWarning("The regions of account '{Account}' could not be discovered: {Reason}", account.DisplayName, regions.Error);
        }

        // The account identity is read from STS. GetCallerIdentity is a global call, but STS still needs a
        // region to sign the request against, so the first region that can be signed in to is used.
        foreach (var region in regions.Regions)
        {
            // Checked for each region, so a long region list stops promptly on shutdown.
            stoppingToken.ThrowIfCancellationRequested();

            try
            {
                var sts = ClientFactory.GetSecurityTokenServiceClient(account, region);
                var response = await sts.GetCallerIdentityAsync(new Amazon.SecurityToken.Model.GetCallerIdentityRequest(), stoppingToken);
                // The ??= keeps the id from the first region that answers, but later regions are
                // still called so that each one's reachability is tested. For example, with three
                // regions where the first fails and the second returns an id, that id is kept and
                // one failure is recorded.
                data.CallerAccountId ??= response.Account;
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                // Only cancellation of stoppingToken is rethrown; any other
                // OperationCanceledException, such as a timeout, falls through and counts the
                // region as unreachable.
                throw;
            }
            catch (Exception ex)
            {
                // The processor reports the first of these reasons when no region could be signed
                // in to.
                data.UnreachableRegions.Add(new RegionFailure(region, ex.Message));
                Logger.LogWarning(ex, "Could not sign in to region '{Region}' for account '{Account}'", region, account.DisplayName);
            }
        }

        await WriteResourceAsync(
            writer,
            new MonitorUnionType
            {
                Type = SourceType.MonitoringAccount,
                AccountMonitoringType = new AccountMonitoringUnionType { Items = [data] }
            },
            data,
            cycle,
            stoppingToken);
    }

    // The account and its regions are one resource, so there is nothing extra to collect per region.
    protected override Task CollectRegionAsync(AccountSettings account, string region, ChannelWriter<MonitorUnionType> writer, CollectionCycle cycle, CancellationToken stoppingToken)
        => Task.CompletedTask;

    /// <summary>
    /// Type is always MonitoringAccount, whatever sourceType is passed. When deleteKey is set,
    /// Delete is true and the single item carries only the fields that identify the resource;
    /// otherwise Items is empty.
    /// </summary>
    protected override MonitorUnionType CreateControlMessage(SourceType sourceType, bool initialCollectionComplete, ResourceKey? deleteKey)
        => new()
        {
            Type = SourceType.MonitoringAccount,
            ResourceUpdateInterval = ResourceUpdateInterval,
            AccountMonitoringType = new AccountMonitoringUnionType
            {
                InitialCollectionComplete = initialCollectionComplete,
                Delete = deleteKey != null,
                Items = deleteKey != null
                    ? [new AccountData { Name = deleteKey.Name, AccountDisplayName = deleteKey.AccountDisplayName, Region = deleteKey.Region }]
                    : []
            }
        };
}

/*
 * Turns one AccountData into a Resource. Control messages are returned after only the description
 * is set, with no findings. Other data is checked in a fixed order: region discovery error, no
 * regions, no successful sign-in, and otherwise an account id mismatch plus one warning per
 * unreachable region. The collected errors and warnings are then passed to ApplyFindings.
 */
using Gallerel.Agent.Aws.DataPipelines.Account.Monitoring.Models;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Agent.Aws.Models;

namespace Gallerel.Agent.Aws.DataPipelines.Account.Monitoring.Processors;

/// <summary>
/// Turns the account sign-in and region reachability result into a Gallerel <see cref="Resource"/>. Runs on
/// the back-end once per account.
/// </summary>
public class AccountMonitorDataProcessor(
    ILogger<AccountMonitorDataProcessor> logger
) : AwsMonitorDataProcessorBase<AccountData>(logger)
{
    public override SourceType HandledType => SourceType.MonitoringAccount;

    protected override int CategoryId => ResourceCategoryIds.ACCOUNT;

    protected override string CategoryName => "AWS Account";

    protected override AwsMonitoringUnionTypeBase<AccountData>? GetPayload(MonitorUnionType message)
        => message.AccountMonitoringType;

    public override Resource Evaluate(AccountData data)
    {
        var resource = CreateResource(data, out var isControlMessage);
        resource.Description = "AWS account sign-in and region reachability";

        if (isControlMessage)
        {
            return resource;
        }

        var errors = new List<string>();
        var warnings = new List<string>();

        // Only the first matching branch applies, so a discovery error together with a null
        // CallerAccountId reports just the discovery error.
        if (!string.IsNullOrWhiteSpace(data.RegionDiscoveryError))
        {
            // Nothing can be monitored without the region list, so this is the error, not e.g. a throttle.
            errors.Add($"The regions of this account could not be read from AWS, so nothing is monitored: {data.RegionDiscoveryError}. " +
                       "Check the credentials and the account:ListRegions permission, or list the regions in the Remote Configuration");
        }
        else if (data.NoRegionsConfigured)
        {
            errors.Add("No region is enabled for this account, so nothing is monitored. Enable a region in the Remote Configuration, " +
                       "or remove all regions to monitor every region that is enabled in AWS");
        }
        else if (data.CallerAccountId == null)
        {
            // The first recorded failure is the earliest region that failed in the collector's
            // loop.
            var reason = data.UnreachableRegions.FirstOrDefault()?.Reason ?? "no reason was returned";
            errors.Add($"Could not sign in to AWS with the configured credentials: {reason}");
        }
        else
        {
            // An empty configured id skips this check; otherwise the match must be exact, using
            // ordinal comparison.
            if (!string.IsNullOrWhiteSpace(data.ConfiguredAccountId)
                && !string.Equals(data.ConfiguredAccountId, data.CallerAccountId, StringComparison.Ordinal))
            {
                errors.Add($"The credentials belong to account {data.CallerAccountId}, but the configured account id is {data.ConfiguredAccountId}");
            }

            // Unreachable regions become warnings only when at least one region signed in.
            foreach (var region in data.UnreachableRegions)
            {
                warnings.Add($"Region '{region.Region}' cannot be reached: {region.Reason}");
            }
        }

        return ApplyFindings(resource, errors, warnings);
    }
}

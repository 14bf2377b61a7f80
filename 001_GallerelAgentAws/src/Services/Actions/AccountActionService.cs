/*
 * Builds the Details view for an AWS account, with one row per region saying whether that region
 * can be signed in to. The account comes from the application name, falling back to the resource
 * name, and the view model is made by the base class with the region "global". Regions are read
 * from AWS when the account uses discovery, and otherwise come from the configured list. Each
 * enabled region is then tried with an STS caller-identity call. Results and failures go into rows
 * instead of ending the call; only cancellation stops it.
 */
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.Models.Actions;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Handles Details for an account: whether each of its regions can be signed in to.
/// </summary>
public class AccountActionService(
    ILogger<AccountActionService> logger,
    IOptionsMonitor<AgentSettingsModel> settings,
    IAwsClientFactory clientFactory,
    IAwsConsoleLinkService consoleLinks,
    ISaveProtectedSettingsService saveProtectedSettingsService)
    : AwsActionServiceBase(logger, settings, clientFactory, consoleLinks, saveProtectedSettingsService), IAccountActionService
{
    /// <inheritdoc />
    protected override string CategoryName => "AWS Account";

    /// <inheritdoc />
    public async Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName,
        CancellationToken cancellationToken = default)
    {
        Logger.LogDebug("Getting AWS Account details view model for {ResourceName} in {ApplicationName}", resourceName,
            applicationName);

        // Fall back to the resource name when the application name does not resolve to an account
        var (resolved, _) = AgentHelper.ParseApplicationName(applicationName, Settings);
        // The application name is tried first and the resource name second. If neither finds an
        // account, an ArgumentException is raised before any AWS call is made.
        var account = resolved ?? AgentHelper.GetAccount(resourceName, Settings)
            ?? throw new ArgumentException(
                $"No match; the AWS account '{resourceName}' is no longer in the Agent configuration. Please contact the System Administrator to review the configuration.");

        // "global" is used because the account view spans all regions, so the console link and
        // Region on the view model are not tied to one region.
        var viewModel = CreateViewModel<AccountDetailsViewModel>("Details", resourceName,
            new AwsActionContext(account, "global"));

        // The regions follow from the account: when discovery is used the account's
        // enabled regions are read from AWS, otherwise the configured list is shown
        string callerAccountId = null;
        // The configured region list is kept unless discovery replaces it below.
        var regions = account.Regions;
        if (AwsRegionResolver.UsesDiscovery(account))
        {
            var resolution = await new AwsRegionResolver(ClientFactory).ResolveAsync(account, cancellationToken);
            // Discovered regions carry only a name, so the enabled check below uses whatever
            // RegionSettings gives by default.
            regions = resolution.Regions.Select(name => new RegionSettings { Name = name }).ToList();
            viewModel.AddProperty("Regions",
                resolution.Error is null
                    ? $"All {regions.Count} regions enabled in AWS"
                    : "Could not be read from AWS");

            // A discovery error marks the whole view as failed, but the loop still runs over
            // whatever regions were returned, possibly none.
            if (resolution.Error is not null)
            {
                viewModel.HasError = true;
                viewModel.ErrorMessage = resolution.Error;
            }
        }

        // Regions with a blank name get no row at all.
        foreach (var region in regions.Where(r => !string.IsNullOrWhiteSpace(r.Name)))
        {
            var regionName = region.Name.Trim();
            // Disabled regions get a row but no sign-in attempt, so they cost no AWS call.
            if (!region.Enabled)
            {
                viewModel.Regions.Add(new AccountRegionRow(regionName, false, false, "Not monitored"));
                continue;
            }

            try
            {
                var sts = ClientFactory.GetSecurityTokenServiceClient(account, regionName);
                var identity = await sts.GetCallerIdentityAsync(new GetCallerIdentityRequest(), cancellationToken);

                // Only the first successful region sets the caller account id; later regions
                // cannot overwrite it.
                callerAccountId ??= identity.Account;
                // The ARN is likewise taken from the first region that signs in.
                viewModel.Arn = string.IsNullOrEmpty(viewModel.Arn) ? identity.Arn ?? string.Empty : viewModel.Arn;
                viewModel.Regions.Add(new AccountRegionRow(regionName, true, true, identity.Arn ?? string.Empty));
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so it aborts the whole view instead of becoming a
                // failed region row.
                throw;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Could not sign in to region '{Region}' for account '{Account}'", regionName,
                    account.DisplayName);

                // Any other failure becomes a row holding the exception message, and the loop
                // moves on to the next region.
                viewModel.Regions.Add(new AccountRegionRow(regionName, true, false, ex.Message));
            }
        }

        // The account id reported by AWS wins over the configured one, and an empty string is used
        // when neither exists.
        viewModel.AccountId = callerAccountId ?? account.AccountId ?? string.Empty;
        viewModel.AddProperty("Configured account id", account.AccountId);
        viewModel.AddProperty("Signs in with", DescribeCredentials(account));
        viewModel.AddProperty("Description", account.Description);

        return viewModel;
    }

    /// <summary>
    /// Describes how the account signs in, for the Details panel.
    /// </summary>
    public static string DescribeCredentials(AccountSettings account)
    {
        // No access key means the SDK's default credential chain signs in.
        if (string.IsNullOrWhiteSpace(account.AccessKeyId))
            return
                "Default AWS credential chain";

        var key = account.AccessKeyId.Trim();
        // Shows at most the last four characters, for example "ABCDEFGH" gives "EFGH". A
        // three-character key "XYZ" is shown whole, since Math.Min(4, 3) is 3.
        return $"Access key ending in {key[^Math.Min(4, key.Length)..]}";
    }

}

/*
 * Gives the regions of an account: the enabled regions listed in its settings, or, when it lists
 * none, the regions enabled in AWS as Account ListRegions reports them. The answer is kept per account
 * until Reset, which a settings reload calls.
 */
using System.Collections.Concurrent;
using Amazon.Account.Model;
using Gallerel.Agent.Aws.Settings;

namespace Gallerel.Agent.Aws.Services;

public class AwsRegionResolver(IAwsClientFactory clientFactory)
{
	/// <summary>
	/// Account ListRegions is answered by the global endpoint, signed for this region.
	/// </summary>
	private const string DiscoveryRegion = "us-east-1";

	private readonly ConcurrentDictionary<AccountSettings, RegionResolution> _resolved = new();

	/// <summary>
	/// The regions to monitor, and why they could not be read from AWS when discovery failed.
	/// </summary>
	public sealed record RegionResolution(List<string> Regions, string? Error);

	/// <summary>
	/// An account that lists no region has its regions read from AWS.
	/// </summary>
	public static bool UsesDiscovery(AccountSettings account) => account.Regions.Count == 0;

	public async Task<RegionResolution> ResolveAsync(AccountSettings account, CancellationToken cancellationToken)
	{
		if (_resolved.TryGetValue(account, out var known))
			return known;

		var resolution = UsesDiscovery(account)
			? await DiscoverAsync(account, cancellationToken).ConfigureAwait(false)
			: new RegionResolution(account.GetEnabledRegionNames(), null);

		// A failed discovery is not kept, so the next cycle tries again.
		if (resolution.Error is null)
			_resolved[account] = resolution;
		return resolution;
	}

	public void Reset() => _resolved.Clear();

	private async Task<RegionResolution> DiscoverAsync(AccountSettings account, CancellationToken cancellationToken)
	{
		try
		{
			using var client = clientFactory.GetAccountClient(account, DiscoveryRegion);
			var regions = new List<string>();
			string? nextToken = null;
			do
			{
				var response = await client.ListRegionsAsync(new ListRegionsRequest
				{
					RegionOptStatusContains = ["ENABLED", "ENABLED_BY_DEFAULT"],
					MaxResults = 50,
					NextToken = nextToken
				}, cancellationToken).ConfigureAwait(false);
				regions.AddRange((response.Regions ?? []).Select(r => r.RegionName).OfType<string>());
				nextToken = response.NextToken;
			}
			while (!string.IsNullOrEmpty(nextToken));

			return new RegionResolution(regions, null);
		}
		catch (Exception exception) when (exception is not OperationCanceledException)
		{
			return new RegionResolution([], $"account:ListRegions failed ({exception.Message}); the account:ListRegions permission is needed to discover the regions");
		}
	}
}

namespace Gallerel.Agent.Aws.DataPipelines.Account.Monitoring.Models;

/// <summary>
/// Holds the sign-in and region reachability result for one AWS account.
/// </summary>
public class AccountData : AwsResourceData
{
    /// <summary>The <c>accountId</c> found in the signed in credentials, if it could be read.</summary>
    public string? CallerAccountId { get; set; }

    /// <summary>The account id given in 'Account id', used to verify the credentials belong to the right account.</summary>
    public string ConfiguredAccountId { get; set; } = string.Empty;

    /// <summary>Why the regions of the account could not be read, when they could not.</summary>
    public string? RegionDiscoveryError { get; set; }

    /// <summary>True when region discovery succeeded but no region was left to monitor.</summary>
    public bool NoRegionsConfigured { get; set; }

    /// <summary>The regions that were verified, whether they could be reached or not.</summary>
    public int CheckedRegionCount { get; set; }

    /// <summary>The regions that could not be reached, and why.</summary>
    public List<RegionFailure> UnreachableRegions { get; set; } = [];
}

/// <summary>A region that could not be reached with the configured credentials.</summary>
public sealed record RegionFailure(string Region, string Reason);

/*
 * Holds an account's region rows, each flagging whether the region is enabled and reachable.
 */
namespace Gallerel.Agent.Aws.Models.Actions;

public sealed class AccountDetailsViewModel : AwsActionViewModel
{
    public List<AccountRegionRow> Regions { get; set; } = [];
}

/// <summary>One region of the account, whether it is enabled and reachable.</summary>
public sealed record AccountRegionRow(string Region, bool Enabled, bool Reachable, string Identity);

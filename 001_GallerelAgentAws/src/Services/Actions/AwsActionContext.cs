using Gallerel.Agent.Aws.Settings;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// The account and region a resource is read in, resolved from the Application name.
/// </summary>
/// <param name="Account">The account the resource belongs to.</param>
/// <param name="Region">The region the resource is read in.</param>
public sealed record AwsActionContext(AccountSettings Account, string Region);

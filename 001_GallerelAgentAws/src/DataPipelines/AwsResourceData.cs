namespace Gallerel.Agent.Aws.DataPipelines;

/// <summary>
/// The data the agent carries for one collected AWS resource. One derived type exists per resource category;
/// the common identifying attributes live here.
/// </summary>
public abstract class AwsResourceData
{
	/// <summary>The name of the resource.</summary>
	public required string Name { get; set; }

	/// <summary>The configured display name of the account the resource belongs to. Used to build the resource Application name.</summary>
	public required string AccountDisplayName { get; set; }

	/// <summary>The AWS region the resource is located in.</summary>
	public required string Region { get; set; }

	/// <summary>
	/// Why the resource could not be evaluated, when it could not be evaluated at all. Null when the collection
	/// succeeded.
	/// </summary>
	public string? UnavailableReason { get; set; }
}

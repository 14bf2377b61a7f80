namespace Gallerel.Agent.Aws.DataPipelines;

/// <summary>
/// The part of the monitoring union type that is common to all AWS monitoring categories.
///
/// Each category carries its own resource data type, while the flags the framework inspects live here.
/// </summary>
/// <typeparam name="TData">The resource type carried by the payload.</typeparam>
public abstract class AwsMonitoringUnionTypeBase<TData> where TData : AwsResourceData
{
	/// <summary>True when the initial collection of all resources has completed in an agent.</summary>
	public bool InitialCollectionComplete { get; set; }

	/// <summary>True when the resources in <see cref="Items"/> should be removed from an agent.</summary>
	public bool Delete { get; set; }

	/// <summary>The collected resources.</summary>
	public List<TData> Items { get; set; } = [];
}

/*
 * Shared shape of per-service settings: an on/off switch, a 15-minute default evaluation period
 * and exclude filters, plus the base for per-resource overrides keyed by name and region.
 */
namespace Gallerel.Agent.Aws.Settings.Base;

public abstract class ServiceConfigurationBase
{
	public bool Enabled { get; set; } = true;

	public string Description { get; set; } = string.Empty;

	public int EvaluationPeriodMinutes { get; set; } = 15;

	public List<ExcludeFilter> ExcludeFilters { get; set; } = [];
}

public class ExcludeFilter
{
	public bool Enabled { get; set; } = true;

	public string Filter { get; set; } = string.Empty;
}

public abstract class SpecificResourceSettings
{
	public string Name { get; set; } = string.Empty;

	public string Region { get; set; } = string.Empty;

	public string Description { get; set; } = string.Empty;

	public bool Matches(string name, string region)
	{
		// Both name and region must match, ignoring case; "Orders" in "US-EAST-1" matches "orders"
		// in "us-east-1".
		return string.Equals(this.Name, name, StringComparison.OrdinalIgnoreCase)
			&& string.Equals(this.Region, region, StringComparison.OrdinalIgnoreCase);
	}
}

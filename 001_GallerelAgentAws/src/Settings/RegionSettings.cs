/*
 * GetEnabledRegionNames skips entries that are disabled or have blank names.
 */
namespace Gallerel.Agent.Aws.Settings;

public class RegionSettings
{
	public bool Enabled { get; set; } = true;

	public string Name { get; set; } = string.Empty;

	public string Description { get; set; } = string.Empty;
}

/*
 * Binds the "Settings" section: a monitoring block with a 300-second default interval, a proxy
 * string, pipeline options and the account list, all non-null by default so readers need no null
 * checks.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Aws.Settings;

[SettingsSection(key: "Settings", Order = 11)]
public class AgentSettingsModel
{
	/// <summary>
	/// Gets or sets Agent settings.
	/// </summary>
	public Monitoring Monitoring { get; set; } = new Monitoring();
}

public class Monitoring
{
	public int IntervalInSeconds { get; set; } = 300;

	public string Proxy { get; set; } = string.Empty;

	public Gallerel.Libraries.Agent.Settings.MonitorPipelinesConfiguration MonitorPipelinesConfiguration { get; set; } = new Gallerel.Libraries.Agent.Settings.MonitorPipelinesConfiguration();

	public List<AccountSettings> Accounts { get; set; } = [];
}

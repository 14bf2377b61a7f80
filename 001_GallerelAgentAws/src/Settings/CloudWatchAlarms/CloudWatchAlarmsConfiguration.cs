/*
 * CloudWatch alarm settings: the status for alarms with insufficient data defaults to "Warning"
 * and can be set per alarm, and All lists the three values defined here, "OK", "Warning" and
 * "Error".
 */
using Gallerel.Agent.Aws.Settings.Base;

namespace Gallerel.Agent.Aws.Settings.CloudWatchAlarms;

public class CloudWatchAlarmsConfiguration : ServiceConfigurationBase
{
	public string InsufficientDataStatus { get; set; } = Gallerel.Agent.Aws.Settings.CloudWatchAlarms.InsufficientDataStatuses.Warning;

	public List<SpecificCloudWatchAlarm> SpecificAlarms { get; set; } = [];
}

public class SpecificCloudWatchAlarm : SpecificResourceSettings
{
	public string? InsufficientDataStatus { get; set; }
}

public static class InsufficientDataStatuses
{
	public const string OK = "OK";

	public const string Warning = "Warning";

	public const string Error = "Error";

	public static readonly IReadOnlyList<string> All =
	[
		OK,
		Warning,
		Error,
	];
}

/*
 * Settings for one monitored AWS account: credentials, the regions to watch, and an optional
 * configuration block per service, each null unless set.
 */
using Gallerel.Agent.Aws.Settings.CloudWatchAlarms;
using Gallerel.Agent.Aws.Settings.EventBridge;
using Gallerel.Agent.Aws.Settings.Lambda;
using Gallerel.Agent.Aws.Settings.Sns;
using Gallerel.Agent.Aws.Settings.Sqs;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Aws.Settings;

public class AccountSettings
{
	public bool Enabled { get; set; } = true;

	public string DisplayName { get; set; } = string.Empty;

	public string Description { get; set; } = string.Empty;

	public string AccountId { get; set; } = string.Empty;

	/// <summary>
	/// AWS regions to monitor (e.g. us-east-1, eu-west-1).
	/// </summary>
	public List<RegionSettings> Regions { get; set; } = [];


	/// <summary>
	/// AWS AccessKeyId. Used for IAM user access keys. Leave empty for IAM roles.
	/// </summary>
	public string AccessKeyId { get; set; } = string.Empty;

	/// <summary>
	/// AWS SecretAccessKey. Used for IAM user access keys. Leave empty for IAM roles.
	/// </summary>
	[Protect]
	public string SecretAccessKey { get; set; } = string.Empty;

	public SqsConfiguration? Sqs { get; set; }

	public SnsConfiguration? Sns { get; set; }

	public EventBridgeConfiguration? EventBridge { get; set; }

	public LambdaConfiguration? Lambda { get; set; }

	public CloudWatchAlarmsConfiguration? CloudWatchAlarms { get; set; }

	/// <summary>
	/// Keeps enabled, non-blank region names, trimmed and deduplicated ignoring case, with the
	/// first spelling kept; for example " us-east-1", "US-EAST-1" and a disabled "eu-west-1" give
	/// ["us-east-1"].
	/// </summary>
	public List<string> GetEnabledRegionNames()
	{
		return Regions
			.Where(region => region.Enabled && !string.IsNullOrWhiteSpace(region.Name))
			.Select(region => region.Name.Trim())
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.ToList();
	}
}

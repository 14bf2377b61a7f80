/*
 * SNS thresholds: failed notifications warn at 1 and fail at 10, switches cover pending
 * confirmations and topics without subscriptions, and both counts have nullable per-topic
 * overrides.
 */
using Gallerel.Agent.Aws.Settings.Base;

namespace Gallerel.Agent.Aws.Settings.Sns;

public class SnsConfiguration : ServiceConfigurationBase
{
	public int FailedNotificationsWarning { get; set; } = 1;

	public int FailedNotificationsError { get; set; } = 10;

	public bool WarnOnPendingConfirmation { get; set; } = true;

	public bool WarnOnNoSubscriptions { get; set; } = true;

	public List<SpecificSnsTopic> SpecificTopics { get; set; } = [];
}

public class SpecificSnsTopic : SpecificResourceSettings
{
	public int? FailedNotificationsWarning { get; set; }

	public int? FailedNotificationsError { get; set; }
}

/*
 * Carries one topic's measured values together with the thresholds and warning flags the collector
 * resolved for it, so the processor needs no settings lookup.
 */
namespace Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring.Models;

public class SnsTopicData : AwsResourceData
{
    /// <summary>Number of notifications that failed delivery in the evaluation period.</summary>
    public double? FailedNotifications { get; set; }

    public int? SubscriptionsConfirmed { get; set; }

    public int? SubscriptionsPending { get; set; }

    public int FailedNotificationsWarning { get; set; }

    public int FailedNotificationsError { get; set; }

    public bool WarnOnPendingConfirmation { get; set; }

    public bool WarnOnNoSubscriptions { get; set; }
}

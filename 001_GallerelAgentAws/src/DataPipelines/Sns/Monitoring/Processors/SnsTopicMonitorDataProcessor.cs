/*
 * Turns one SNS topic's collected data into a resource with Error and Warning findings. It checks
 * failed notifications against the thresholds, then checks for pending and missing subscriptions.
 */
using Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring.Models;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Agent.Aws.Models;

namespace Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring.Processors;

public class SnsTopicMonitorDataProcessor(ILogger<SnsTopicMonitorDataProcessor> logger)
    : AwsMonitorDataProcessorBase<SnsTopicData>(logger)
{
    public override SourceType HandledType => SourceType.MonitoringSnsTopic;
    protected override int CategoryId => ResourceCategoryIds.SNSTOPIC;
    protected override string CategoryName => "SNS Topic";

    protected override AwsMonitoringUnionTypeBase<SnsTopicData>? GetPayload(MonitorUnionType message)
        => message.SnsMonitoringType;

    public override Resource Evaluate(SnsTopicData data)
    {
        // When the base marks the data as handled, that resource is returned as it is and none of
        // the topic rules below run.
        var resource = CreateResource(data, out var handled);
        if (handled)
            return resource;

        var problems = new List<string>();
        var warnings = new List<string>();

        // Error is tested first, and the else-if means a topic gets at most one
        // failed-notification finding, never both.
        if (Reached(data.FailedNotifications, data.FailedNotificationsError))
        {
            problems.Add($"{data.FailedNotifications} notification(s) failed, which reaches the Error threshold of {data.FailedNotificationsError}");
        }
        else if (Reached(data.FailedNotifications, data.FailedNotificationsWarning))
        {
            warnings.Add($"{data.FailedNotifications} notification(s) failed, which reaches the Warning threshold of {data.FailedNotificationsWarning}");
        }

        // A null pending count, as when the attributes could not be read, fails the pattern and
        // adds no warning.
        if (data.WarnOnPendingConfirmation && data.SubscriptionsPending is > 0)
        {
            warnings.Add($"{data.SubscriptionsPending} subscription(s) are pending confirmation");
        }

        // Requires both counts to be exactly 0, so unknown (null) counts never count as having no
        // subscriptions.
        if (data.WarnOnNoSubscriptions && data.SubscriptionsConfirmed == 0 && data.SubscriptionsPending == 0)
        {
            warnings.Add("The topic has no subscriptions");
        }

        return ApplyFindings(resource, problems, warnings);
    }
}

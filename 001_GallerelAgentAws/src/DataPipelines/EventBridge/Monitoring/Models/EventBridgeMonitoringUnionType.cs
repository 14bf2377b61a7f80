/*
 * Gives the shared monitoring payload a concrete type for EventBridge rule data.
 */
namespace Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring.Models;

public class EventBridgeMonitoringUnionType : AwsMonitoringUnionTypeBase<EventBridgeRuleData>
{
}

/*
 * Binds the shared monitoring payload shape to CloudWatchAlarmData items without adding any
 * members.
 */
namespace Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring.Models;

public class CloudWatchAlarmMonitoringUnionType : AwsMonitoringUnionTypeBase<CloudWatchAlarmData>
{
}

/*
 * Kinds of collected data: one per monitored resource type, plus AI diagnostics. The explicit
 * numbers keep each value fixed.
 */
namespace Gallerel.Agent.Aws.DataPipelines;

public enum SourceType
{
    MonitoringAccount = 0,
    MonitoringSqsQueue = 1,
    MonitoringSqsDeadLetterQueue = 2,
    MonitoringSnsTopic = 3,
    MonitoringEventBridgeRule = 4,
    MonitoringLambdaFunction = 5,
    MonitoringCloudWatchAlarm = 6,
    AIDiagnostics = 7
}

namespace Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.Models;

/// <summary>
/// Monitoring payload for SQS queues.
/// </summary>
public class SqsMonitoringUnionType : AwsMonitoringUnionTypeBase<SqsQueueData>
{
}

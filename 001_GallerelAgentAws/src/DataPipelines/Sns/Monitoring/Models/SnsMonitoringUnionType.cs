/*
 * Fixes the shared monitoring payload type to SNS topic items.
 */
namespace Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring.Models;

public class SnsMonitoringUnionType : AwsMonitoringUnionTypeBase<SnsTopicData>;

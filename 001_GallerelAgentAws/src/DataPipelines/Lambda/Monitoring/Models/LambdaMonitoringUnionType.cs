/*
 * Gives the shared monitoring payload a concrete type for Lambda function data.
 */
namespace Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring.Models;

public class LambdaMonitoringUnionType : AwsMonitoringUnionTypeBase<LambdaFunctionData>
{
}

/*
 * Message payload type carrying StateMachineData items for Step Functions monitoring.
 */
namespace Gallerel.Agent.Aws.DataPipelines.StepFunctions.Monitoring.Models
{
    public class StepFunctionsMonitoringUnionType : AwsMonitoringUnionTypeBase<StateMachineData>
    { }
}

/*
 * Rates one StateMachineData record against the thresholds it carries, producing a Resource with
 * error and warning findings. Evaluate starts from CreateResource and returns that result
 * untouched when it reports done. Otherwise failed plus timed-out executions are checked against
 * the error threshold, and aborted and throttled executions each against their own warning
 * threshold. ApplyFindings then merges the two lists into the resource.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Aws.DataPipelines.StepFunctions.Monitoring.Models;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Aws.DataPipelines.StepFunctions.Monitoring.Processors;

public class StateMachineMonitorDataProcessor : AwsMonitorDataProcessorBase<StateMachineData>
{
    public StateMachineMonitorDataProcessor(ILogger<StateMachineMonitorDataProcessor> logger) : base(logger)
    { }

    public override SourceType HandledType => SourceType.MonitoringStepFunctionsStateMachine;

    protected override int CategoryId => 7;

    protected override string CategoryName => "Step Functions State Machine";

    protected override AwsMonitoringUnionTypeBase<StateMachineData>? GetPayload(MonitorUnionType message)
        => message.StepFunctionsMonitoringType;

    public override Resource Evaluate(StateMachineData data)
    {
        var resource = CreateResource(data, out var done);
        if (done)
        {
            return resource;
        }

        var errors = new List<string>();
        var warnings = new List<string>();

        // Missing counts become 0 only for this combined check; for example, 3 failed and 2 timed
        // out are compared as 5 against FailedExecutionsError.
        var executionsFailed = data.ExecutionsFailed ?? 0;
        var executionsTimedOut = data.ExecutionsTimedOut ?? 0;
        if (Reached(executionsFailed + executionsTimedOut, data.FailedExecutionsError))
        {
            errors.Add($"{executionsFailed} execution(s) failed and {executionsTimedOut} timed out, which reaches the Error threshold of {data.FailedExecutionsError}");
        }
        if (Reached(data.ExecutionsAborted, data.AbortedExecutionsWarning))
        {
            warnings.Add($"{data.ExecutionsAborted} execution(s) were aborted, which reaches the Warning threshold of {data.AbortedExecutionsWarning}");
        }
        if (Reached(data.ExecutionsThrottled, data.ThrottledExecutionsWarning))
        {
            warnings.Add($"{data.ExecutionsThrottled} execution(s) were throttled, which reaches the Warning threshold of {data.ThrottledExecutionsWarning}");
        }

        return ApplyFindings(resource, errors, warnings);
    }
}

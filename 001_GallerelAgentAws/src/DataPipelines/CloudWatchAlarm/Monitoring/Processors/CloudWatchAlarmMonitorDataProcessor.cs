/*
 * Turns each CloudWatchAlarmData into a resource. ALARM becomes an error, INSUFFICIENT_DATA
 * follows the policy resolved by the collector, and a disabled alarm is always forced to an error.
 * GetPayload tells the shared base where the items sit in a message, and Evaluate then sets the
 * status.
 */
using Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring.Models;
using Gallerel.Agent.Aws.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Agent.Aws.Models;

namespace Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring.Processors;

/// <summary>
/// Maps CloudWatch alarm state to resource status: ALARM → error, INSUFFICIENT_DATA → configurable outcome, OK → ok.
/// </summary>
public class CloudWatchAlarmMonitorDataProcessor : AwsMonitorDataProcessorBase<CloudWatchAlarmData>
{
    public CloudWatchAlarmMonitorDataProcessor(ILogger<CloudWatchAlarmMonitorDataProcessor> logger)
        : base(logger)
    {
    }

    /// <inheritdoc />
    public override SourceType HandledType => SourceType.MonitoringCloudWatchAlarm;

    /// <inheritdoc />
    protected override int CategoryId => ResourceCategoryIds.CLOUDWATCHALARM;

    /// <inheritdoc />
    protected override string CategoryName => "CloudWatch Alarm";

    /// <inheritdoc />
    protected override AwsMonitoringUnionTypeBase<CloudWatchAlarmData>? GetPayload(MonitorUnionType message) =>
        message.CloudWatchAlarmMonitoringType;

    /// <inheritdoc />
    public override Resource Evaluate(CloudWatchAlarmData data)
    {
        // Control-message updates come back exactly as CreateResource built them, with no state
        // mapping.
        var resource = CreateResource(data, out var isControlMessageUpdate);
        if (isControlMessageUpdate)
        {
            return resource;
        }

        // Whitespace-only reasons are treated as missing too.
        var reason = string.IsNullOrWhiteSpace(data.StateReason) ? "no reason was given" : data.StateReason;

        // The match ignores case. Any other state, including OK or empty, leaves the status and
        // log text as CreateResource set them.
        switch (data.StateValue.ToUpperInvariant())
        {
            case "ALARM":
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText = $"The alarm is in the ALARM state: {reason}";
                break;
            case "INSUFFICIENT_DATA":
                // For example, "error" maps to Error and "Ok" maps to Ok, while a blank or unknown
                // policy such as "Warn" maps to Warning.
                resource.StatusCode = data.InsufficientDataStatus.ToUpperInvariant() switch
                {
                    "OK" => ResourceStatusCodeDto.Ok,
                    "ERROR" => ResourceStatusCodeDto.Error,
                    _ => ResourceStatusCodeDto.Warning
                };
                // No log text is added when insufficient data is treated as OK.
                if (resource.StatusCode != ResourceStatusCodeDto.Ok)
                {
                    resource.LogText = $"The alarm is in the INSUFFICIENT_DATA state: {reason}";
                }
                break;
        }

        // A disabled alarm does not notify at all, so it can fail silently; surface it explicitly.
        if (data.IsDisabled)
        {
            // Runs after the state mapping, so even an alarm in the OK state becomes an error,
            // with its note placed ahead of any existing text.
            var state = string.IsNullOrEmpty(data.StateValue) ? "unknown" : data.StateValue;
            var disabledNote = $"The alarm is disabled: its actions are switched off in AWS, so it does not notify or run its actions (state {state})";
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = string.IsNullOrEmpty(resource.LogText) ? disabledNote : $"{disabledNote}. {resource.LogText}";
        }

        return resource;
    }
}

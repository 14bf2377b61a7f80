/*
 * Runs the Step Functions collector as a hosted background service, handing it the shared
 * MonitorUnionType channel writer and settings monitor through the generic
 * DataCollectorBackgroundService base.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.DataPipelines.StepFunctions.Monitoring;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;
using System.Threading.Channels;

namespace Gallerel.Agent.Aws.DataPipelines.StepFunctions.Monitoring.BackgroundServices;

public class AwsStepFunctionsMonitoringBackgroundService : DataCollectorBackgroundService<
    AwsStepFunctionsMonitorDataCollector,
    MonitorUnionType,
    AgentSettingsModel>
{
    public AwsStepFunctionsMonitoringBackgroundService(
        ILogger<DataCollectorBackgroundService<
            AwsStepFunctionsMonitorDataCollector,
            MonitorUnionType,
            AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AwsStepFunctionsMonitorDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    /// <summary>
    /// The interval comes from the shared Monitoring.IntervalInSeconds setting rather than the Step
    /// Functions settings; for example, 300 yields a five-minute TimeSpan.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
        => TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
}

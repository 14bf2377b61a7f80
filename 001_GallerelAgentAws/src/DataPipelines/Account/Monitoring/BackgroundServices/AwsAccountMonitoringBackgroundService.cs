/*
 * Runs AwsAccountMonitorDataCollector on a repeating schedule through
 * DataCollectorBackgroundService and writes its output to the shared monitor channel.
 */
using System.Threading.Channels;
using Gallerel.Agent.Aws.DataPipelines.Account.Monitoring;
using Gallerel.Agent.Aws.Settings;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Aws.DataPipelines.Account.Monitoring.BackgroundServices;

/// <summary>
/// Background service that periodically monitors the sign-in and region reachability of the configured AWS
/// accounts and updates Gallerel with the result.
/// </summary>
public class AwsAccountMonitoringBackgroundService(
    ILogger<DataCollectorBackgroundService<AwsAccountMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    AwsAccountMonitorDataCollector dataCollector,
    ChannelWriter<MonitorUnionType> channelWriter
) : DataCollectorBackgroundService<AwsAccountMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(logger, optionsMonitor, dataCollector, channelWriter)
{
    /// <summary>
    /// The interval comes from the settings object passed in, for example 300 gives a five-minute
    /// cycle.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
        => TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
}

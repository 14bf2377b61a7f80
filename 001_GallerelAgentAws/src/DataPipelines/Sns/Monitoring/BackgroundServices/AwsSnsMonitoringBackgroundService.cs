/*
 * Runs the SNS monitoring collector as a hosted service, passing every dependency to the shared
 * collector base class and adding only the pause between cycles.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring.BackgroundServices;

/// <summary>
/// Background service that drives the <see cref="AwsSnsMonitorDataCollector"/> on a configurable
/// interval and writes one <see cref="MonitorUnionType"/> message per monitored topic to the channel.
/// </summary>
public class AwsSnsMonitoringBackgroundService(
    ILogger<DataCollectorBackgroundService<AwsSnsMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    AwsSnsMonitorDataCollector dataCollector,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<AwsSnsMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(
        logger,
        optionsMonitor,
        dataCollector,
        channelWriter)
{
    /// <summary>
    /// Uses the same Monitoring.IntervalInSeconds value as the SQS service, so both run at one
    /// rate; for example, 300 yields a five-minute TimeSpan.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}

/*
 * Runs the SQS monitoring collector as a hosted service. Every dependency goes straight to the
 * shared collector base class, and this subclass only decides how long to wait between collection
 * cycles.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring;
using Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.Models;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.BackgroundServices;

/// <summary>
/// Background service that drives the <see cref="AwsSqsMonitorDataCollector"/> on a configurable
/// interval and writes one <see cref="MonitorUnionType"/> message per monitored queue to the channel.
/// Output is consumed by the existing Gallerel processor pipeline.
/// </summary>
public class AwsSqsMonitoringBackgroundService(
    ILogger<DataCollectorBackgroundService<AwsSqsMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    AwsSqsMonitorDataCollector dataCollector,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<AwsSqsMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(
        logger,
        optionsMonitor,
        dataCollector,
        channelWriter)
{
    /// <summary>
    /// Reads the interval from the settings model it is given and treats it as whole seconds, so 60
    /// becomes one minute and 0 becomes TimeSpan.Zero. The SNS service reads the same setting, so
    /// changing it changes both.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}

/*
 * Hosts the CloudWatch alarm collector as a background service that writes its messages into the
 * shared monitor channel. The generic base does the running and scheduling, and this class
 * supplies only the interval.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring.BackgroundServices;

/// <summary>
/// Background service wrapper for AwsCloudWatchAlarmMonitorDataCollector.
/// Reads monitoring interval from agentsettings.json at runtime.
/// </summary>
public class AwsCloudWatchAlarmMonitoringBackgroundService : DataCollectorBackgroundService<AwsCloudWatchAlarmMonitorDataCollector, MonitorUnionType, AgentSettingsModel>
{
    public AwsCloudWatchAlarmMonitoringBackgroundService(
        ILogger<DataCollectorBackgroundService<AwsCloudWatchAlarmMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
        IOptionsMonitor<AgentSettingsModel> optionsMonitor,
        AwsCloudWatchAlarmMonitorDataCollector dataCollector,
        ChannelWriter<MonitorUnionType> channelWriter)
        : base(logger, optionsMonitor, dataCollector, channelWriter)
    {
    }

    /// <summary>
    /// Reads the monitoring interval from the settings model.
    /// </summary>
    protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel)
    {
        // Uses the shared Monitoring.IntervalInSeconds setting rather than an alarm-specific one;
        // a value of 30 gives a 30-second interval.
        return TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
    }
}

/*
 * Runs the EventBridge collector on a repeating schedule by handing it to the generic collector
 * background service, which passes its messages to the shared channel writer. It reads the same
 * Monitoring.IntervalInSeconds setting as the Lambda service, so both run on one interval.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring.BackgroundServices;

public class AwsEventBridgeMonitoringBackgroundService(
	ILogger<DataCollectorBackgroundService<AwsEventBridgeMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
	IOptionsMonitor<AgentSettingsModel> optionsMonitor,
	AwsEventBridgeMonitorDataCollector dataCollector,
	ChannelWriter<MonitorUnionType> channelWriter)
	: DataCollectorBackgroundService<AwsEventBridgeMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(
		logger,
		optionsMonitor,
		dataCollector,
		channelWriter)
{
	protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) =>
		TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
}

/*
 * Runs the Lambda collector on a repeating schedule by handing it to the generic collector
 * background service, which passes the collector's messages to the shared channel writer. Only the
 * interval is defined here.
 */
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.Agent.BackgroundServices;

namespace Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring.BackgroundServices;

public class AwsLambdaMonitoringBackgroundService(
	ILogger<DataCollectorBackgroundService<AwsLambdaMonitorDataCollector, MonitorUnionType, AgentSettingsModel>> logger,
	IOptionsMonitor<AgentSettingsModel> optionsMonitor,
	AwsLambdaMonitorDataCollector dataCollector,
	ChannelWriter<MonitorUnionType> channelWriter)
	: DataCollectorBackgroundService<AwsLambdaMonitorDataCollector, MonitorUnionType, AgentSettingsModel>(
		logger,
		optionsMonitor,
		dataCollector,
		channelWriter)
{
	/// <summary>
	/// The interval comes from Monitoring.IntervalInSeconds in the settings the base passes in, so
	/// a value of 60 means one run per minute.
	/// </summary>
	protected override TimeSpan GetInterval(AgentSettingsModel agentSettingsModel) =>
		TimeSpan.FromSeconds(agentSettingsModel.Monitoring.IntervalInSeconds);
}

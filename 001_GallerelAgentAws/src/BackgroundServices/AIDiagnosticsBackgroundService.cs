/*
 * Runs the AI diagnostics collector on a repeating schedule through the shared data-collector base
 * class. The base class receives the logger, the live settings monitor, the collector, and the
 * channel writer that MonitorUnionType items are written to. This subclass supplies only the
 * interval.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.DataPipelines;
using Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Settings;
using System.Threading.Channels;

namespace Gallerel.Agent.Aws.BackgroundServices;

/// <summary>
/// Background Service that collects AI diagnostics data and writes it to the channel.
/// </summary>
public class AIDiagnosticsBackgroundService(
    ILogger<DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>> logger,
    IOptionsMonitor<AiDiagnosticsSettingsModel> optionsMonitor,
    AiDiagnosticsMonitoringDataCollector sourceService,
    ChannelWriter<MonitorUnionType> channelWriter)
    : DataCollectorBackgroundService<AiDiagnosticsMonitoringDataCollector, MonitorUnionType, AiDiagnosticsSettingsModel>(logger, optionsMonitor, sourceService, channelWriter)
{
    /// <summary>
    /// Turns the interval from the settings, in seconds, into a TimeSpan; for example, 300 gives
    /// five minutes.
    /// </summary>
    protected override TimeSpan GetInterval(AiDiagnosticsSettingsModel settings) => TimeSpan.FromSeconds(settings.GetIntervalInSeconds());
}

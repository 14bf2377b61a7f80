/*
 * Records the outcome of one AI diagnostics scan in a shared AIDiagnosticsResult and then writes a
 * status message to the monitor channel. The result object is changed in place, so the caller's
 * instance carries the state from one scan to the next. An Error or Warning that has not been
 * manually cleared survives a later Ok scan; only its last-scan fields are refreshed. The message
 * that is written carries the status kept on the result, so a kept Error or Warning is sent again.
 */
using System.Threading.Channels;
using Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Contains extension methods to help with the sending of data from monitoring operations to the back-end channel that eventually will send them to the Gallerel database.
/// </summary>
public static class ChannelWriterExtensions
{
    /// <summary>
    /// Writes the monitor data to the channel asynchronous.
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="aiDiagnosticsResult"></param>
    /// <param name="intervalInSeconds"></param>
    /// <param name="message"></param>
    /// <param name="statusCode"></param>
    /// <param name="startTime"></param>
    /// <returns></returns>
    public static async Task WriteDataToTheChannelAsync(this ChannelWriter<MonitorUnionType> writer, AIDiagnosticsResult aiDiagnosticsResult, int intervalInSeconds, string message, ResourceStatusCodeDto statusCode, DateTime startTime)
    {
        // Read once, so that every timestamp set by this call holds the same instant.
        DateTime currentTimestamp = DateTime.UtcNow;

        if (aiDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Error
        || aiDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Warning)
        {

            // A standing Error or Warning is kept when the new scan is Ok and nobody has cleared
            // it. For example, stored Error plus new Ok leaves StatusCode at Error and sets
            // LastScanResult to "No new errors detected".
            if (!aiDiagnosticsResult.IsManuallyCleared && statusCode == ResourceStatusCodeDto.Ok)
            {
                aiDiagnosticsResult.LastScanTimestamp = currentTimestamp;
                aiDiagnosticsResult.LastScanResult = "No new errors detected";
            }
            else
            {
                // This branch runs when the problem was manually cleared or the new scan is not
                // Ok. The new status replaces the old one, and the flag is reset, so the next Ok
                // scan cannot silently clear a fresh error.
                aiDiagnosticsResult.StatusCode = statusCode;
                aiDiagnosticsResult.Analysis = message;
                aiDiagnosticsResult.Timestamp = currentTimestamp;
                aiDiagnosticsResult.LastScanTimestamp = currentTimestamp;
                aiDiagnosticsResult.LastScanResult = message;
                aiDiagnosticsResult.IsManuallyCleared = false;
            }
        }
        else
        {
            aiDiagnosticsResult.StatusCode = statusCode;
            aiDiagnosticsResult.Analysis = message;
            aiDiagnosticsResult.Timestamp = currentTimestamp;
            aiDiagnosticsResult.LastScanTimestamp = currentTimestamp;
            aiDiagnosticsResult.LastScanResult = message;
            aiDiagnosticsResult.IsManuallyCleared = false;
        }

        MonitorUnionType unionType = new()
        {
            Type = SourceType.AIDiagnostics,
            AIDiagnosticsType = new()
            {
                StatusCode = aiDiagnosticsResult.StatusCode,
                IntervalInSeconds = intervalInSeconds
            },
            ResourceUpdateInterval = TimeSpan.FromSeconds(intervalInSeconds)
        };

        // WriteAsync waits while a bounded channel has no room, so a slow reader slows the scan
        // loop.
        await writer.WriteAsync(unionType).ConfigureAwait(false);
    }
}

/*
 * Holds the latest AI diagnostics outcome together with its last-scan details;
 * WriteDataToTheChannelAsync changes it in place between scans.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring.Models;

public class AIDiagnosticsResult
{
    public string Analysis { get; set; } = string.Empty;
    public ResourceStatusCodeDto StatusCode { get; set; }
    public DateTime Timestamp { get; set; }

    public DateTime LastScanTimestamp { get; set; }

    public string LastScanResult { get; set; } = string.Empty;

    public bool IsManuallyCleared { get; set; } = false;

    /// <summary>
    /// True for Error or Warning until IsManuallyCleared is set; under this same condition an Ok
    /// scan leaves the stored status unchanged.
    /// </summary>
    public bool IsPersistentError => (this.StatusCode == ResourceStatusCodeDto.Error || this.StatusCode == ResourceStatusCodeDto.Warning)
        && !this.IsManuallyCleared;
}

/*
 * Payload on the monitor channel that carries the AI diagnostics status and its interval in
 * seconds.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring.Models;

public class AIDiagnosticsUnionType
{
    public ResourceStatusCodeDto StatusCode { get; set; }
    public int IntervalInSeconds { get; set; }

    public bool InitialCollectionComplete { get; set; }
}

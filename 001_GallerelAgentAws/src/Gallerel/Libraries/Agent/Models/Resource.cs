using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Libraries.Agent.Models;

/// <summary>
/// One monitored item on the heartbeat; Name and Application identify it.
/// </summary>
public class Resource
{
    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public int CategoryId { get; set; }

    public string Application { get; set; } = string.Empty;

    public string ApplicationDescription { get; set; } = string.Empty;

    public ResourceStatusCodeDto StatusCode { get; set; }

    public string? LogText { get; set; }

    public int ErrorCode { get; set; }
}

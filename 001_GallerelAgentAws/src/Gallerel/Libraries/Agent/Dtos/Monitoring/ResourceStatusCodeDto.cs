namespace Gallerel.Libraries.Agent.Dtos.Monitoring;

/// <summary>
/// Status of a resource; the good state has three names.
/// </summary>
public enum ResourceStatusCodeDto
{
    Normal = 0,
    Ok = Normal,
    Healthy = Normal,
    Warning = 1,
    Error = 2,
    Unknown = 3,
    Unavailable = 4
}

/// <summary>
/// Extra source information an agent may report; this agent reports none.
/// </summary>
public class SourceDtoExtensions
{
}

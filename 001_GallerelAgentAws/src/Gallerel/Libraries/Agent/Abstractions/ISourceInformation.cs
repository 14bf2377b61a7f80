using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Describes the agent on the heartbeat.
/// </summary>
public interface ISourceInformation
{
    string Environment { get; }

    string AgentType { get; }

    SourceDtoExtensions Extensions { get; }
}

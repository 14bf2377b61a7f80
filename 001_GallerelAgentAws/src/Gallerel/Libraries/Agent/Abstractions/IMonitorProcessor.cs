using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Turns the pipeline messages of one type into the resources the heartbeat reports.
/// </summary>
public interface IMonitorProcessor<TMessage, TType>
{
    TType HandledType { get; }

    bool InitialProsessingComplete { get; }

    ResourceCollection Resources { get; }

    Task ProcessAsync(TMessage message, CancellationToken token);
}

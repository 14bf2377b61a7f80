using System.Threading.Channels;

namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Collects data on a schedule and writes it to a pipeline channel.
/// </summary>
public interface IDataCollector<TMessage, TSettings>
{
    /// <summary>
    /// Runs one collection cycle; false means the cycle failed.
    /// </summary>
    Task<bool> GetDataAsync(ChannelWriter<TMessage> writer, CancellationToken stoppingToken);

    /// <summary>
    /// Hands changed settings to the collector.
    /// </summary>
    void Reload(TSettings settings, CancellationToken stoppingToken);

    void ResetLastProcessedTimeForConfiguration(Guid id);
}

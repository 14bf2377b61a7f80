/*
 * Describes one metric to fetch and collects the fetched values per key, along with an optional
 * error.
 */
namespace Gallerel.Agent.Aws.DataPipelines;

public sealed record MetricRequest(
    string Key,
    string Namespace,
    string MetricName,
    string Statistic,
    IReadOnlyDictionary<string, string> Dimensions);

public sealed class MetricFetchResult
{
    /// <summary>
    /// Keys compare ordinally; Set overwrites an existing key, and Get returns null when a key is
    /// missing.
    /// </summary>
    private readonly Dictionary<string, double> _values = new(StringComparer.Ordinal);

    public string? Error { get; init; }

    public void Set(string key, double value) => _values[key] = value;

    public double? Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
}

namespace Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring.Models;

using System.Text.Json.Serialization;

/// <summary>
/// Serilog JSON log schema
/// </summary>
public class LogEntry
{
    /// <summary>
    /// Log timestamp with timezone information (readonly).
    /// </summary>
    [JsonPropertyName("Timestamp")]
    public DateTimeOffset Timestamp { get; set; }

    /// <summary>
    /// Log level (e.g., "Error", "Warning", "Information", "Debug").
    /// </summary>
    [JsonPropertyName("Level")]
    public string Level { get; set; } = string.Empty;

    /// <summary>
    /// Message template string containing placeholders in curly braces.
    /// </summary>
    [JsonPropertyName("MessageTemplate")]
    public string MessageTemplate { get; set; } = string.Empty;

    /// <summary>
    /// Rendered message with parameter values substituted.
    /// </summary>
    [JsonPropertyName("RenderedMessage")]
    public string RenderedMessage { get; set; } = string.Empty;

    /// <summary>
    /// Exception information (null if no exception).
    /// </summary>
    [JsonPropertyName("Exception")]
    public string? Exception { get; set; }

    /// <summary>
    /// Additional properties stored as key-value pairs.
    /// </summary>
    [JsonPropertyName("Properties")]
    public LogProperties? Properties { get; set; }
}

using System.Text.Json.Serialization;

namespace Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring.Models;
/// <summary>
/// Properties contained in the log entry. 
/// </summary>
public class LogProperties
{
    /// <summary>
    /// Source context / class name (e.g., "MyNamespace.MyController").
    /// </summary>
    [JsonPropertyName("SourceContext")]
    public string? SourceContext { get; set; }

    /// <summary>
    /// Thread ID (numeric value).
    /// </summary>
    [JsonPropertyName("ThreadId")]
    public int ThreadId { get; set; }

    /// <summary>
    /// Subscription Id.
    /// </summary>
    [JsonPropertyName("subscriptionId")]
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Resource Group Name.
    /// </summary>
    [JsonPropertyName("resourceGroupName")]
    public string? ResourceGroupName { get; set; }

    /// <summary>
    /// Site Name.
    /// </summary>
    [JsonPropertyName("siteName")]
    public string? SiteName { get; set; }
}

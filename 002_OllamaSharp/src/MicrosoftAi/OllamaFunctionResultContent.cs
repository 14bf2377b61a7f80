using System.Text.Json;
using System.Text.Json.Serialization;

namespace OllamaSharp.MicrosoftAi;

/// <summary>
/// The result of a tool call as it is sent back to the model in a tool message.
/// </summary>
public class OllamaFunctionResultContent
{
    [JsonPropertyName("call_id")]
    public string? CallId { get; set; }

    [JsonPropertyName("result")]
    public JsonElement? Result { get; set; }
}

/*
 * Wire models for the chat endpoint: the request with its messages, offered tools and options, and
 * the lines of the answer, the last of which adds the done reason and token counts. Properties
 * marked WhenWritingNull are left out of the JSON when null, while the others are written even as
 * null. Message has its own nested Function for a call's name and arguments, distinct from the
 * top-level Function that declares a tool.
 */
using System.Text.Json.Serialization;

namespace OllamaSharp.Models.Chat;

/// <summary>
/// POST /api/chat.
/// </summary>
public class ChatRequest : OllamaRequest
{
    /// <summary>
    /// Must be set before sending; null! only silences the nullable check.
    /// </summary>
    [JsonPropertyName("model")]
    public string Model { get; set; } = null!;

    [JsonPropertyName("messages")]
    public IEnumerable<Message>? Messages { get; set; }

    [JsonPropertyName("tools")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IEnumerable<Tool>? Tools { get; set; }

    [JsonPropertyName("options")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RequestOptions? Options { get; set; }

    /// <summary>
    /// Defaults to true, so a request is sent with stream true unless set otherwise.
    /// </summary>
    [JsonPropertyName("stream")]
    public bool Stream { get; set; } = true;
}

public class Message
{
    [JsonPropertyName("role")]
    public string? Role { get; set; }

    [JsonPropertyName("content")]
    public string? Content { get; set; }

    [JsonPropertyName("tool_calls")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IEnumerable<ToolCall>? ToolCalls { get; set; }

    /// <summary>
    /// Names the tool on a "tool" message that carries a function result.
    /// </summary>
    [JsonPropertyName("tool_name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ToolName { get; set; }

    public class ToolCall
    {
        [JsonPropertyName("id")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Id { get; set; }

        [JsonPropertyName("function")]
        public Function? Function { get; set; }
    }

    public class Function
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Values are object-typed. When read from JSON, System.Text.Json gives each value as a
        /// JsonElement.
        /// </summary>
        [JsonPropertyName("arguments")]
        public IDictionary<string, object?>? Arguments { get; set; }
    }
}

/// <summary>
/// A tool offered to the model.
/// </summary>
public class Tool
{
    [JsonPropertyName("type")]
    public string? Type { get; set; } = "function";

    [JsonPropertyName("function")]
    public Function? Function { get; set; }
}

public class Function
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("parameters")]
    public Parameters? Parameters { get; set; }
}

public class Parameters
{
    /// <summary>
    /// Defaults to "object", so the parameters are declared as a JSON object schema.
    /// </summary>
    [JsonPropertyName("type")]
    public string? Type { get; set; } = "object";

    [JsonPropertyName("properties")]
    public Dictionary<string, Property>? Properties { get; set; }

    [JsonPropertyName("required")]
    public IEnumerable<string>? Required { get; set; }
}

public class Property
{
    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("description")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Description { get; set; }

    [JsonPropertyName("enum")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IEnumerable<string>? Enum { get; set; }
}

/// <summary>
/// One line of a chat answer.
/// </summary>
public class ChatResponseStream
{
    [JsonPropertyName("model")]
    public string? Model { get; set; }

    [JsonPropertyName("created_at")]
    public string? CreatedAtString { get; set; }

    /// <summary>
    /// null! hides that a line may lack a message; ToContents checks for null.
    /// </summary>
    [JsonPropertyName("message")]
    public Message Message { get; set; } = null!;

    [JsonPropertyName("done")]
    public bool Done { get; set; }

    /// <summary>
    /// Set when the server reports an error inside the stream.
    /// </summary>
    [JsonPropertyName("error")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Error { get; set; }
}

/// <summary>
/// The last line of a chat answer, with its metrics.
/// </summary>
public class ChatDoneResponseStream : ChatResponseStream
{
    /// <summary>
    /// Both counts are plain int, so a line without them reads as 0.
    /// </summary>
    [JsonPropertyName("done_reason")]
    public string? DoneReason { get; set; }

    [JsonPropertyName("prompt_eval_count")]
    public int PromptEvalCount { get; set; }

    [JsonPropertyName("eval_count")]
    public int EvalCount { get; set; }
}

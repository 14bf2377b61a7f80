/*
 * Converts between Microsoft.Extensions.AI chat types and the server's chat wire models.
 * ToChatRequest turns a message history and ChatOptions into a ChatRequest, with ToTool flattening
 * each function schema and ToElement turning values into JsonElement. ToChatResponse maps a final
 * answer line to a whole response, and ToChatResponseUpdate maps each streamed line; both share
 * ToContents, ToFinishReason, ToUsage and ParseCreatedAt. No state is kept between calls.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.AI;
using OllamaSharp.Models;
using OllamaSharp.Models.Chat;

namespace OllamaSharp.MicrosoftAi;

/// <summary>
/// Maps between Microsoft.Extensions.AI's chat types and the server's chat models.
/// </summary>
internal static class AbstractionMapper
{
    /// <summary>
    /// Non-empty Instructions become a leading system message. Each input message then yields at
    /// most one message for its text and calls, followed by one "tool" message per function result.
    /// </summary>
    public static ChatRequest ToChatRequest(IEnumerable<ChatMessage> messages, ChatOptions? options, string defaultModel, bool stream)
    {
        // Maps CallId to name and is filled in message order. A result therefore finds its name
        // only if its call came in the same or an earlier message, and a repeated CallId keeps the
        // later name.
        var callNames = new Dictionary<string, string>();
        var mapped = new List<Message>();
        if (!string.IsNullOrEmpty(options?.Instructions))
            mapped.Add(new Message { Role = "system", Content = options.Instructions });

        foreach (var message in messages)
        {
            var calls = message.Contents.OfType<FunctionCallContent>().ToList();
            foreach (var call in calls)
                callNames[call.CallId] = call.Name;

            // Text parts are joined with no separator; for example, "Hel" and "lo" give "Hello".
            // Content other than text, function calls and function results is not mapped.
            var text = string.Concat(message.Contents.OfType<TextContent>().Select(c => c.Text));
            var results = message.Contents.OfType<FunctionResultContent>().ToList();

            // A message with one result and no text or calls fails this test and yields only its
            // tool message. A message holding none of the three still yields one empty message.
            if (text.Length > 0 || calls.Count > 0 || results.Count == 0)
            {
                mapped.Add(new Message
                {
                    Role = message.Role.Value,
                    Content = text,
                    ToolCalls = calls.Count > 0
                        ? calls.Select(c => new Message.ToolCall
                        {
                            Id = c.CallId,
                            Function = new Message.Function
                            {
                                Name = c.Name,
                                Arguments = c.Arguments?.ToDictionary(a => a.Key, a => (object?)ToElement(a.Value))
                            }
                        }).ToList()
                        : null
                });
            }

            // An unknown CallId leaves ToolName null, and the WhenWritingNull attribute then
            // leaves it out of the JSON.
            foreach (var result in results)
            {
                mapped.Add(new Message
                {
                    Role = "tool",
                    Content = JsonSerializer.Serialize(new OllamaFunctionResultContent { CallId = result.CallId, Result = ToElement(result.Result) }, JsonSourceGenerationContext.Default.OllamaFunctionResultContent),
                    ToolName = callNames.GetValueOrDefault(result.CallId)
                });
            }
        }

        // ModelId wins over defaultModel. Without ChatOptions no options object is sent. Only
        // AIFunctionDeclaration tools are offered, and an empty list becomes null so the tools key
        // is omitted.
        return new ChatRequest
        {
            Model = options?.ModelId ?? defaultModel,
            Messages = mapped,
            Stream = stream,
            Options = options == null ? null : new RequestOptions
            {
                Temperature = options.Temperature,
                TopP = options.TopP,
                TopK = options.TopK,
                Seed = options.Seed is long seed ? (int)seed : null,
                NumPredict = options.MaxOutputTokens,
                Stop = options.StopSequences?.ToArray(),
                FrequencyPenalty = options.FrequencyPenalty,
                PresencePenalty = options.PresencePenalty
            },
            Tools = options?.Tools?.OfType<AIFunctionDeclaration>().Select(ToTool).ToList() is { Count: > 0 } tools ? tools : null
        };
    }

    /// <summary>
    /// Message and response ids are new Guids on each call, so mapping the same line twice gives
    /// different ids.
    /// </summary>
    public static ChatResponse ToChatResponse(ChatDoneResponseStream done)
    {
        var message = new ChatMessage(ChatRole.Assistant, ToContents(done.Message))
        {
            MessageId = Guid.NewGuid().ToString("N"),
            RawRepresentation = done.Message
        };
        return new ChatResponse(message)
        {
            ResponseId = Guid.NewGuid().ToString("N"),
            ModelId = done.Model,
            CreatedAt = ParseCreatedAt(done.CreatedAtString),
            FinishReason = ToFinishReason(done),
            Usage = ToUsage(done),
            RawRepresentation = done
        };
    }

    /// <summary>
    /// Callers pass the same ids for every chunk of one answer so the updates group together. Usage
    /// and finish reason appear only on the chunk whose Done is true.
    /// </summary>
    public static ChatResponseUpdate ToChatResponseUpdate(ChatDoneResponseStream chunk, string responseId, string messageId)
    {
        var contents = ToContents(chunk.Message);
        if (chunk.Done)
            contents.Add(new UsageContent(ToUsage(chunk)));

        return new ChatResponseUpdate(ChatRole.Assistant, contents)
        {
            ResponseId = responseId,
            MessageId = messageId,
            ModelId = chunk.Model,
            CreatedAt = ParseCreatedAt(chunk.CreatedAtString),
            FinishReason = chunk.Done ? ToFinishReason(chunk) : null,
            RawRepresentation = chunk
        };
    }

    /// <summary>
    /// A null message gives no contents, and an empty Content gives no TextContent. A tool call
    /// without an id gets a new Guid, and one without a name gets the empty string.
    /// </summary>
    private static List<AIContent> ToContents(Message? message)
    {
        var contents = new List<AIContent>();
        if (message == null)
            return contents;
        if (!string.IsNullOrEmpty(message.Content))
            contents.Add(new TextContent(message.Content));
        foreach (var call in message.ToolCalls ?? [])
        {
            contents.Add(new FunctionCallContent(
                call.Id ?? Guid.NewGuid().ToString("N"),
                call.Function?.Name ?? string.Empty,
                call.Function?.Arguments?.ToDictionary(a => a.Key, a => a.Value)));
        }

        return contents;
    }

    /// <summary>
    /// Only the top-level "properties" are read, keeping each property's type, description and enum
    /// values as strings; for example, enum [1,2] becomes "1","2". A schema without "required"
    /// gives an empty list.
    /// </summary>
    private static Tool ToTool(AIFunctionDeclaration function)
    {
        var schema = function.JsonSchema;
        var properties = new Dictionary<string, Property>();
        if (schema.TryGetProperty("properties", out var props) && props.ValueKind == JsonValueKind.Object)
        {
            foreach (var property in props.EnumerateObject())
            {
                properties[property.Name] = new Property
                {
                    Type = SchemaType(property.Value),
                    Description = property.Value.TryGetProperty("description", out var d) ? d.GetString() : null,
                    Enum = property.Value.TryGetProperty("enum", out var e) && e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().Select(v => v.ToString()).ToList() : null
                };
            }
        }

        return new Tool
        {
            Function = new Function
            {
                Name = function.Name,
                Description = function.Description,
                Parameters = new Parameters
                {
                    Properties = properties,
                    Required = schema.TryGetProperty("required", out var required) && required.ValueKind == JsonValueKind.Array
                        ? required.EnumerateArray().Select(r => r.GetString()!).ToList()
                        : []
                }
            }
        };
    }

    /// <summary>
    /// The schema's type; of a list such as ["string","null"] the entry that is not null.
    /// </summary>
    private static string? SchemaType(JsonElement schema)
    {
        // A missing "type" gives null. A list such as ["string","null"] gives "string", while
        // ["null"] alone gives null.
        if (!schema.TryGetProperty("type", out var type))
            return null;
        return type.ValueKind == JsonValueKind.Array
            ? type.EnumerateArray().Select(t => t.GetString()).FirstOrDefault(t => t != "null")
            : type.GetString();
    }

    /// <summary>
    /// A JsonElement passes through unchanged. Any other value is serialized with the default AI
    /// options for its runtime type, and null uses the object type info.
    /// </summary>
    private static JsonElement ToElement(object? value)
        => value is JsonElement element ? element : JsonSerializer.SerializeToElement(value, AIJsonUtilities.DefaultOptions.GetTypeInfo(value?.GetType() ?? typeof(object)));

    /// <summary>
    /// Any tool call in the message makes the reason ToolCalls, whatever DoneReason says. "stop"
    /// and "length" map to the known reasons, and other strings become custom ones.
    /// </summary>
    private static ChatFinishReason? ToFinishReason(ChatDoneResponseStream done)
    {
        if (done.Message?.ToolCalls?.Any() == true)
            return ChatFinishReason.ToolCalls;
        return done.DoneReason switch
        {
            "stop" => ChatFinishReason.Stop,
            "length" => ChatFinishReason.Length,
            null => null,
            var other => new ChatFinishReason(other)
        };
    }

    /// <summary>
    /// The total is the sum of both counts; for example, 12 prompt and 30 output tokens give 42.
    /// </summary>
    private static UsageDetails ToUsage(ChatDoneResponseStream done) => new()
    {
        InputTokenCount = done.PromptEvalCount,
        OutputTokenCount = done.EvalCount,
        TotalTokenCount = done.PromptEvalCount + done.EvalCount
    };

    /// <summary>
    /// A null or unparsable timestamp gives null. A timestamp without an offset is read as UTC.
    /// </summary>
    private static DateTimeOffset? ParseCreatedAt(string? createdAt)
        => DateTimeOffset.TryParse(createdAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var value) ? value : null;
}

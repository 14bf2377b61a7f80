using System.Text.Json.Serialization;

namespace OllamaSharp.Models;

// Source-generated serialization context: every type listed here gets generated metadata, so
// serializing through this context needs no runtime reflection. A new request or response type
// must be added here too, or serializing it through this context fails. Two types are both named
// Function, one nested in Message and one in the Chat namespace, so one gets TypeInfoPropertyName
// "MessageFunction" to keep the generated property names distinct. JsonNode and JsonElement are
// included for free-form JSON values such as tool arguments. WriteIndented makes every payload
// written here indented.
[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(ErrorResponse))]
[JsonSerializable(typeof(DeleteModelRequest))]
[JsonSerializable(typeof(ListModelsResponse))]
[JsonSerializable(typeof(ListRunningModelsResponse))]
[JsonSerializable(typeof(EmbedRequest))]
[JsonSerializable(typeof(EmbedResponse))]
[JsonSerializable(typeof(ShowModelRequest))]
[JsonSerializable(typeof(ShowModelResponse))]
[JsonSerializable(typeof(CreateModelRequest))]
[JsonSerializable(typeof(CreateModelResponse))]
[JsonSerializable(typeof(PullModelRequest))]
[JsonSerializable(typeof(PullModelResponse))]
[JsonSerializable(typeof(PushModelRequest))]
[JsonSerializable(typeof(PushModelResponse))]
[JsonSerializable(typeof(GenerateDoneResponseStream))]
[JsonSerializable(typeof(GenerateResponseStream))]
[JsonSerializable(typeof(GenerateRequest))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Message.ToolCall))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Message.Function), TypeInfoPropertyName = "MessageFunction")]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Tool))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Function))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Parameters))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Property))]
[JsonSerializable(typeof(System.Text.Json.Nodes.JsonNode))]
[JsonSerializable(typeof(System.Text.Json.JsonElement))]
[JsonSerializable(typeof(OllamaSharp.MicrosoftAi.OllamaFunctionResultContent))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.ChatRequest))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.ChatDoneResponseStream))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.ChatResponseStream))]
[JsonSerializable(typeof(SystemOneRequest))]
[JsonSerializable(typeof(SystemOneResponse))]
[JsonSerializable(typeof(SystemOneQuestion))]
[JsonSerializable(typeof(SystemOneChoiceQuestion))]
[JsonSerializable(typeof(SystemOneNoulQuestion))]
[JsonSerializable(typeof(SystemOneScoreQuestion))]
[JsonSerializable(typeof(SystemOneNoulCriteria))]
[JsonSerializable(typeof(SystemOneAnswer))]
[JsonSerializable(typeof(SystemOneChoiceAnswer))]
[JsonSerializable(typeof(SystemOneNoulAnswer))]
[JsonSerializable(typeof(SystemOneScoreAnswer))]
[JsonSerializable(typeof(SystemOneUsage))]
[JsonSerializable(typeof(string))]
partial class JsonSourceGenerationContext : JsonSerializerContext
{
}

/*
 * Declares a System.Text.Json source-generated serializer context covering the model, generate,
 * chat, tool and "System One" request and response types, so their JSON metadata is produced at
 * compile time instead of through runtime reflection. The class is partial because the source
 * generator supplies its body, with one typed metadata property for each listed type. A type
 * missing from this list has no metadata in this context, so serializing it through this context's
 * options fails unless another resolver supplies it.
 */
using System.Text.Json.Serialization;

namespace OllamaSharp.Models;

// WriteIndented makes output from this context multi-line and indented. Message.Function is given
// the property name "MessageFunction" because it shares the simple name Function with
// Chat.Function, and two generated properties with one name would collide.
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
// Generate
[JsonSerializable(typeof(GenerateDoneResponseStream))]
[JsonSerializable(typeof(GenerateResponseStream))]
[JsonSerializable(typeof(GenerateRequest))]
// Chat
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Message.ToolCall))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Message.Function), TypeInfoPropertyName = "MessageFunction")]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Tool))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Function))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Parameters))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.Property))]
[JsonSerializable(typeof(System.Text.Json.Nodes.JsonNode))]
[JsonSerializable(typeof(System.Text.Json.JsonElement))]
[JsonSerializable(typeof(MicrosoftAi.OllamaFunctionResultContent))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.ChatRequest))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.ChatDoneResponseStream))]
[JsonSerializable(typeof(OllamaSharp.Models.Chat.ChatResponseStream))]
// System One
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
internal partial class JsonSourceGenerationContext : JsonSerializerContext;

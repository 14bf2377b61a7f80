using OllamaSharp.Models.Chat;
using OllamaSharp.MicrosoftAi;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace OllamaSharp.Models;

internal partial class JsonSourceGenerationContext : JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Writes a finished generation result as one JSON object. Optional members are left out
    /// entirely rather than written as null, so readers must treat a missing property as absent.
    /// </summary>
    private void GenerateDoneResponseStreamSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::OllamaSharp.Models.GenerateDoneResponseStream value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // Context is written only when present, so a result without context omits the property
        // instead of emitting null.
        long[] __value_Context = value.Context;
        if (__value_Context is not null)
        {
            writer.WritePropertyName(PropName_context);
            Int64ArraySerializeHandler(writer, __value_Context);
        }

        // DoneReason, Model, CreatedAtString and Response are always written. A null string here
        // becomes a JSON null rather than dropping the property.
        writer.WriteString(PropName_done_reason, value.DoneReason);
        writer.WriteNumber(PropName_total_duration, value.TotalDuration);
        writer.WriteNumber(PropName_load_duration, value.LoadDuration);
        writer.WriteNumber(PropName_prompt_eval_count, value.PromptEvalCount);
        writer.WriteNumber(PropName_prompt_eval_duration, value.PromptEvalDuration);
        writer.WriteNumber(PropName_eval_count, value.EvalCount);
        writer.WriteNumber(PropName_eval_duration, value.EvalDuration);
        writer.WriteString(PropName_model, value.Model);
        writer.WriteString(PropName_created_at, value.CreatedAtString);
        writer.WriteString(PropName_response, value.Response);

        // Thinking is omitted when null, which keeps output for non-thinking models free of the
        // property.
        string __value_Thinking = value.Thinking;
        if (__value_Thinking is not null)
        {
            writer.WriteString(PropName_thinking, __value_Thinking);
        }

        writer.WriteBoolean(PropName_done, value.Done);
        // Logprobs is always written, unlike the other optional members.
        writer.WritePropertyName(PropName_logprobs);
        IEnumerableLogprobSerializeHandler(writer, value.Logprobs);

        string __value_Image = value.Image;
        if (__value_Image is not null)
        {
            writer.WriteString(PropName_image, __value_Image);
        }

        // The step counters are written only when they have a value. A run with no step progress
        // produces neither "completed" nor "total".
        long? __value_CompletedSteps = value.CompletedSteps;
        if (__value_CompletedSteps.HasValue)
        {
            writer.WritePropertyName(PropName_completed);
            global::System.Text.Json.JsonSerializer.Serialize(writer, __value_CompletedSteps, this.NullableInt64);
        }

        long? __value_TotalSteps = value.TotalSteps;
        if (__value_TotalSteps.HasValue)
        {
            writer.WritePropertyName(PropName_total);
            global::System.Text.Json.JsonSerializer.Serialize(writer, __value_TotalSteps, this.NullableInt64);
        }

        writer.WriteEndObject();
    }

    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.GenerateRequest> GenerateRequest
    {
        // Built once on first access and cached. Later reads return the same instance from
        // Options.
        get => _GenerateRequest ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.GenerateRequest>)Options.GetTypeInfo(typeof(global::OllamaSharp.Models.GenerateRequest));
    }

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.GenerateRequest> Create_GenerateRequest(global::System.Text.Json.JsonSerializerOptions options)
    {
        // A converter registered on the options at runtime takes precedence, and the generated
        // metadata below is then skipped.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::OllamaSharp.Models.GenerateRequest>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.GenerateRequest> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::OllamaSharp.Models.GenerateRequest> objectInfo = new()
            {
                ObjectCreator = () => new global::OllamaSharp.Models.GenerateRequest(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => GenerateRequestPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(global::OllamaSharp.Models.GenerateRequest).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = null
            };
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::OllamaSharp.Models.GenerateRequest>(options, objectInfo);
            // Null means the number handling set on the options applies to this type.
            jsonTypeInfo.NumberHandling = null;
        }

        // Set on both paths, so the returned metadata is attributed to this context.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}

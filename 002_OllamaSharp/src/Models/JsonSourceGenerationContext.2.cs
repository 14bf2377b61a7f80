#pragma warning disable

namespace OllamaSharp.Models;

using global::System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.Runtime.CompilerServices;
using global::System.Text.Json;
using global::System.Text.Json.Serialization;
using global::System.Text.Json.Serialization.Metadata;

internal partial class JsonSourceGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    private static JsonPropertyInfo[] EmbedRequestPropInit(JsonSerializerOptions options)
    {
        // The array length must equal the number of entries filled below. Adding a property to
        // EmbedRequest means growing this array and adding a slot.
        var properties = new JsonPropertyInfo[7];

        var info0 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::OllamaSharp.Models.EmbedRequest),
            Converter = null,
            Getter = static obj => ((global::OllamaSharp.Models.EmbedRequest)obj).Model,
            Setter = static (obj, value) => ((global::OllamaSharp.Models.EmbedRequest)obj).Model = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Model",
            JsonPropertyName = "model",
            AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.EmbedRequest).GetProperty("Model", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        // Model is marked non-nullable in both directions. With nullable annotations respected, a
        // null model is rejected on write and on read instead of silently passing through.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        var info1 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<string>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::OllamaSharp.Models.EmbedRequest),
            Converter = null,
            Getter = static obj => ((global::OllamaSharp.Models.EmbedRequest)obj).Input!,
            Setter = static (obj, value) => ((global::OllamaSharp.Models.EmbedRequest)obj).Input = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Input",
            JsonPropertyName = "input",
            AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.EmbedRequest).GetProperty("Input", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.List<string>), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<string>>(options, info1);
        // Input is non-nullable in both directions, as Model is.
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        var info2 = new JsonPropertyInfoValues<global::OllamaSharp.Models.RequestOptions>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::OllamaSharp.Models.EmbedRequest),
            Converter = null,
            Getter = static obj => ((global::OllamaSharp.Models.EmbedRequest)obj).Options!,
            Setter = static (obj, value) => ((global::OllamaSharp.Models.EmbedRequest)obj).Options = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Options",
            JsonPropertyName = "options",
            AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.EmbedRequest).GetProperty("Options", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::OllamaSharp.Models.RequestOptions), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Options has no nullability flags set, so null is accepted both when reading and writing.
        properties[2] = JsonMetadataServices.CreatePropertyInfo<global::OllamaSharp.Models.RequestOptions>(options, info2);

        var info3 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::OllamaSharp.Models.EmbedRequest),
            Converter = null,
            Getter = static obj => ((global::OllamaSharp.Models.EmbedRequest)obj).KeepAlive,
            Setter = static (obj, value) => ((global::OllamaSharp.Models.EmbedRequest)obj).KeepAlive = value,
            IgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "KeepAlive",
            JsonPropertyName = "keep_alive",
            AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.EmbedRequest).GetProperty("KeepAlive", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        // keep_alive is skipped on write when null. Its metadata must agree with the explicit null
        // check in EmbedRequestSerializeHandler.
        properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

        var info4 = new JsonPropertyInfoValues<bool?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::OllamaSharp.Models.EmbedRequest),
            Converter = null,
            Getter = static obj => ((global::OllamaSharp.Models.EmbedRequest)obj).Truncate,
            Setter = static (obj, value) => ((global::OllamaSharp.Models.EmbedRequest)obj).Truncate = value!,
            IgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Truncate",
            JsonPropertyName = "truncate",
            AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.EmbedRequest).GetProperty("Truncate", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // truncate is nullable, so an absent value stays distinct from false.
        properties[4] = JsonMetadataServices.CreatePropertyInfo<bool?>(options, info4);

        var info5 = new JsonPropertyInfoValues<int?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::OllamaSharp.Models.EmbedRequest),
            Converter = null,
            Getter = static obj => ((global::OllamaSharp.Models.EmbedRequest)obj).Dimensions,
            Setter = static (obj, value) => ((global::OllamaSharp.Models.EmbedRequest)obj).Dimensions = value!,
            IgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Dimensions",
            JsonPropertyName = "dimensions",
            AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.EmbedRequest).GetProperty("Dimensions", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Dimensions is nullable for the same reason: an unset value stays distinct from zero.
        properties[5] = JsonMetadataServices.CreatePropertyInfo<int?>(options, info5);

        var info6 = new JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, string>>
        {
            // CustomHeaders is declared on the base OllamaRequest, so the getter casts to that
            // type rather than to EmbedRequest.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::OllamaSharp.Models.OllamaRequest),
            Converter = null,
            Getter = static obj => ((global::OllamaSharp.Models.OllamaRequest)obj).CustomHeaders!,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "CustomHeaders",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.OllamaRequest).GetProperty("CustomHeaders", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.Dictionary<string, string>), global::System.Array.Empty<global::System.Type>(), null),
        };
        // The property has no setter, so on read the value is never assigned from JSON. It is only
        // read when writing.
        properties[6] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, string>>(options, info6);
        // Only the get side is marked non-nullable, because there is no set side to mark.
        properties[6].IsGetNullable = false;

        return properties;
    }

    /// <summary>
    /// This fast-path writer must stay in step with the property metadata in EmbedRequestPropInit.
    /// Property names, order and the null-skipping rules have to match, or reflection-free writes
    /// and metadata-driven writes will produce different JSON.
    /// </summary>
    private void EmbedRequestSerializeHandler(Utf8JsonWriter writer, global::OllamaSharp.Models.EmbedRequest? value)
    {
        // A null request is written as a JSON null literal rather than an empty object.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // model, input and options are always written. A null Options reaches its handler and is
        // written as null, because it has no ignore condition.
        writer.WriteString(PropName_model, value.Model);
        writer.WritePropertyName(PropName_input);
        ListStringSerializeHandler(writer, value.Input);
        writer.WritePropertyName(PropName_options);
        RequestOptionsSerializeHandler(writer, value.Options);

        {
            // The value is read into a local once, so the null check and the write see the same
            // value. keep_alive is left out entirely when null, matching WhenWritingNull in its
            // metadata.
            string? __value_KeepAlive = value.KeepAlive;
            if (__value_KeepAlive != null)
            {
                writer.WriteString(PropName_keep_alive, __value_KeepAlive);
            }
        }

        {
            // When truncate is null the property is omitted, so the server falls back to its own
            // default instead of receiving an explicit null.
            bool? __value_Truncate = value.Truncate;
            if (__value_Truncate != null)
            {
                writer.WritePropertyName(PropName_truncate);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Truncate, NullableBoolean);
            }
        }

        {
            // dimensions follows the same omit-when-null rule as truncate and keep_alive.
            int? __value_Dimensions = value.Dimensions;
            if (__value_Dimensions != null)
            {
                writer.WritePropertyName(PropName_dimensions);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Dimensions, NullableInt32);
            }
        }

        // CustomHeaders has no JSON name override, so its name comes from the property name as
        // written here. It is always emitted, even when empty.
        writer.WritePropertyName(PropName_CustomHeaders);
        DictionaryStringStringSerializeHandler(writer, value.CustomHeaders);
        writer.WriteEndObject();
    }

    /// <summary>
    /// The info is fetched lazily through Options, so every caller gets the instance the options
    /// resolved, including one backed by a custom converter. It is then cached in the backing
    /// field.
    /// </summary>
    public JsonTypeInfo<global::OllamaSharp.Models.EmbedResponse> EmbedResponse => _EmbedResponse ??= (JsonTypeInfo<global::OllamaSharp.Models.EmbedResponse>)Options.GetTypeInfo(typeof(global::OllamaSharp.Models.EmbedResponse));

    /// <summary>
    /// Builds the metadata for EmbedResponse, which the server sends back for an embedding request.
    /// </summary>
    private JsonTypeInfo<global::OllamaSharp.Models.EmbedResponse> Create_EmbedResponse(JsonSerializerOptions options)
    {
        // A converter registered at runtime for this type takes precedence over the metadata built
        // here. Only when none is found is the object metadata below created.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::OllamaSharp.Models.EmbedResponse>(options, out var jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<global::OllamaSharp.Models.EmbedResponse>
            {
                // The parameterless constructor is used, with properties assigned afterwards
                // through their setters.
                ObjectCreator = static () => new global::OllamaSharp.Models.EmbedResponse(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => EmbedResponsePropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.EmbedResponse).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = EmbedResponseSerializeHandler,
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::OllamaSharp.Models.EmbedResponse>(options, objectInfo);
            // A null here means the NumberHandling of the supplied options applies instead of a
            // type-level override.
            jsonTypeInfo.NumberHandling = null;
        }

        // This runs on both paths, so the returned info always reports this context as its
        // resolver, even when it came from a runtime converter.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static JsonPropertyInfo[] EmbedResponsePropInit(JsonSerializerOptions options)
    {
        // This length must match the four entries below.
        var properties = new JsonPropertyInfo[4];

        var info0 = new JsonPropertyInfoValues<global::System.Collections.Generic.List<float[]>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::OllamaSharp.Models.EmbedResponse),
            Converter = null,
            Getter = static obj => ((global::OllamaSharp.Models.EmbedResponse)obj).Embeddings!,
            Setter = static (obj, value) => ((global::OllamaSharp.Models.EmbedResponse)obj).Embeddings = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Embeddings",
            JsonPropertyName = "embeddings",
            AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.EmbedResponse).GetProperty("Embeddings", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.List<float[]>), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<float[]>>(options, info0);
        // Embeddings is non-nullable both ways, so a response carrying "embeddings": null fails
        // instead of producing a null list.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        var info1 = new JsonPropertyInfoValues<long?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::OllamaSharp.Models.EmbedResponse),
            Converter = null,
            Getter = static obj => ((global::OllamaSharp.Models.EmbedResponse)obj).TotalDuration,
            Setter = static (obj, value) => ((global::OllamaSharp.Models.EmbedResponse)obj).TotalDuration = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "TotalDuration",
            JsonPropertyName = "total_duration",
            AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.EmbedResponse).GetProperty("TotalDuration", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(long?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Durations are nullable, so a response without total_duration deserializes with null
        // rather than 0.
        properties[1] = JsonMetadataServices.CreatePropertyInfo<long?>(options, info1);

        var info2 = new JsonPropertyInfoValues<long?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::OllamaSharp.Models.EmbedResponse),
            Converter = null,
            Getter = static obj => ((global::OllamaSharp.Models.EmbedResponse)obj).LoadDuration,
            Setter = static (obj, value) => ((global::OllamaSharp.Models.EmbedResponse)obj).LoadDuration = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "LoadDuration",
            JsonPropertyName = "load_duration",
            AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.EmbedResponse).GetProperty("LoadDuration", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(long?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // load_duration is nullable for the same reason, so a missing value reads back as null.
        properties[2] = JsonMetadataServices.CreatePropertyInfo<long?>(options, info2);

        var info3 = new JsonPropertyInfoValues<int?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::OllamaSharp.Models.EmbedResponse),
            Converter = null,
            Getter = static obj => ((global::OllamaSharp.Models.EmbedResponse)obj).PromptEvalCount,
            Setter = static (obj, value) => ((global::OllamaSharp.Models.EmbedResponse)obj).PromptEvalCount = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "PromptEvalCount",
            JsonPropertyName = "prompt_eval_count",
            AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.EmbedResponse).GetProperty("PromptEvalCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // prompt_eval_count is nullable too, keeping an absent count distinct from a count of
        // zero.
        properties[3] = JsonMetadataServices.CreatePropertyInfo<int?>(options, info3);

        return properties;
    }

    /// <summary>
    /// This writer must mirror EmbedResponsePropInit in names and order.
    /// </summary>
    private void EmbedResponseSerializeHandler(Utf8JsonWriter writer, global::OllamaSharp.Models.EmbedResponse? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        writer.WritePropertyName(PropName_embeddings);
        // Each embedding is written as its own array of floats. For example, two inputs with three
        // dimensions each give [[a,b,c],[d,e,f]].
        ListSingleArraySerializeHandler(writer, value.Embeddings);
        writer.WritePropertyName(PropName_total_duration);
        // Unlike the request writer, nullable fields here carry no ignore condition. A null
        // duration is written as an explicit null, not omitted.
        global::System.Text.Json.JsonSerializer.Serialize(writer, value.TotalDuration, NullableInt64);
        writer.WritePropertyName(PropName_load_duration);
        global::System.Text.Json.JsonSerializer.Serialize(writer, value.LoadDuration, NullableInt64);
        writer.WritePropertyName(PropName_prompt_eval_count);
        // prompt_eval_count is likewise written as null when absent, rather than left out.
        global::System.Text.Json.JsonSerializer.Serialize(writer, value.PromptEvalCount, NullableInt32);
        writer.WriteEndObject();
    }

    /// <summary>
    /// This cached accessor works the same way as the one for EmbedResponse.
    /// </summary>
    public JsonTypeInfo<global::OllamaSharp.Models.ErrorResponse> ErrorResponse => _ErrorResponse ??= (JsonTypeInfo<global::OllamaSharp.Models.ErrorResponse>)Options.GetTypeInfo(typeof(global::OllamaSharp.Models.ErrorResponse));

    /// <summary>
    /// Builds the metadata for ErrorResponse, the body read when the server returns an error.
    /// </summary>
    private JsonTypeInfo<global::OllamaSharp.Models.ErrorResponse> Create_ErrorResponse(JsonSerializerOptions options)
    {
        // As for EmbedResponse, a runtime custom converter wins over the object metadata built
        // here.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::OllamaSharp.Models.ErrorResponse>(options, out var jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<global::OllamaSharp.Models.ErrorResponse>
            {
                ObjectCreator = static () => new global::OllamaSharp.Models.ErrorResponse(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => ErrorResponsePropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.ErrorResponse).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = ErrorResponseSerializeHandler,
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::OllamaSharp.Models.ErrorResponse>(options, objectInfo);
            // A null here means the options' number handling governs error bodies too.
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using OllamaSharp.MicrosoftAi;
using OllamaSharp.Models;
using OllamaSharp.Models.Chat;

namespace OllamaSharp.Models;

internal partial class JsonSourceGenerationContext : JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<Model[]> ModelArray
    {
        // Cached after the first lookup; Options.GetTypeInfo calls back into this context's
        // resolver, which reaches Create_ModelArray.
        get => _ModelArray ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<Model[]>)Options.GetTypeInfo(typeof(Model[]));
    }

    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<Model[]> Create_ModelArray(JsonSerializerOptions options)
    {
        // When the options carry a converter for Model[], that converter's type info is used and
        // the generated array metadata below is skipped.
        if (!TryGetTypeInfoForRuntimeCustomConverter<Model[]>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<Model[]> jsonTypeInfo))
        {
            // ObjectCreator is null because arrays are built by the array info itself while
            // reading.
            var values = new System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<Model[]>
            {
                ObjectCreator = null,
                SerializeHandler = ModelArraySerializeHandler
            };

            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo(options, values);
            // Null number handling keeps the options' default rather than forcing string-number
            // reading for arrays.
            jsonTypeInfo.NumberHandling = null;
        }
        // Set on both branches so the info records this context as its source, including when a
        // runtime converter supplied it.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// A null array becomes JSON null; an empty array becomes "[]".
    /// </summary>
    private void ModelArraySerializeHandler(System.Text.Json.Utf8JsonWriter writer, Model[] value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();
        for (int i = 0; i < value.Length; i++)
        {
            // Each element goes through the Model fast path, so null elements are handled there.
            ModelSerializeHandler(writer, value[i]);
        }
        writer.WriteEndArray();
    }

    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<ModelInfo> ModelInfo
    {
        // Same lazy caching as ModelArray; the first call may race, but each racing call yields
        // equivalent metadata.
        get => _ModelInfo ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<ModelInfo>)Options.GetTypeInfo(typeof(ModelInfo));
    }

    /// <summary>
    /// No SerializeHandler is given, so writing ModelInfo uses the metadata path, which can emit
    /// the extension-data dictionary.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<ModelInfo> Create_ModelInfo(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<ModelInfo>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<ModelInfo> jsonTypeInfo))
        {
            var objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<ModelInfo>
            {
                ObjectCreator = () => new ModelInfo(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => ModelInfoPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(ModelInfo).GetConstructor(
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                    null,
                    System.Array.Empty<System.Type>(),
                    null),
                SerializeHandler = null
            };

            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<ModelInfo>(options, objectInfo);
            // Number handling is left to the options, so quoted numbers in "general.file_type" are
            // rejected unless the options allow them.
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ModelInfoPropInit(JsonSerializerOptions options)
    {
        // The array length must equal the number of info blocks below; adding a property means
        // raising this count and filling the next index.
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

        // JsonPropertyName "general.architecture" is taken as one literal key containing a dot,
        // not a nested path; a payload with a "general" object would not match it and would fall
        // into ExtraInfo.
        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ModelInfo),
            Converter = null,
            Getter = static obj => ((ModelInfo)obj).Architecture,
            Setter = static (obj, value) => ((ModelInfo)obj).Architecture = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Architecture",
            JsonPropertyName = "general.architecture",
            AttributeProviderFactory = () => typeof(ModelInfo).GetProperty("Architecture", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Array.Empty<System.Type>(), null)
        };
        properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

        // FileType is nullable, so a missing key leaves null rather than zero.
        var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ModelInfo),
            Converter = null,
            Getter = static obj => ((ModelInfo)obj).FileType,
            Setter = static (obj, value) => ((ModelInfo)obj).FileType = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "FileType",
            JsonPropertyName = "general.file_type",
            AttributeProviderFactory = () => typeof(ModelInfo).GetProperty("FileType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(int?), System.Array.Empty<System.Type>(), null)
        };
        properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

        // long? holds parameter counts beyond int range, e.g. 70000000000.
        var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ModelInfo),
            Converter = null,
            Getter = static obj => ((ModelInfo)obj).ParameterCount,
            Setter = static (obj, value) => ((ModelInfo)obj).ParameterCount = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ParameterCount",
            JsonPropertyName = "general.parameter_count",
            AttributeProviderFactory = () => typeof(ModelInfo).GetProperty("ParameterCount", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(long?), System.Array.Empty<System.Type>(), null)
        };
        properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

        var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ModelInfo),
            Converter = null,
            Getter = static obj => ((ModelInfo)obj).QuantizationVersion,
            Setter = static (obj, value) => ((ModelInfo)obj).QuantizationVersion = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "QuantizationVersion",
            JsonPropertyName = "general.quantization_version",
            AttributeProviderFactory = () => typeof(ModelInfo).GetProperty("QuantizationVersion", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(int?), System.Array.Empty<System.Type>(), null)
        };
        properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

        // IsExtensionData makes ExtraInfo collect every JSON member not matched by the four dotted
        // names above, and write its entries back as top-level members.
        var info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<IDictionary<string, object>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ModelInfo),
            Converter = null,
            Getter = static obj => ((ModelInfo)obj).ExtraInfo,
            Setter = static (obj, value) => ((ModelInfo)obj).ExtraInfo = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = true,
            NumberHandling = null,
            PropertyName = "ExtraInfo",
            JsonPropertyName = null,
            AttributeProviderFactory = () => typeof(ModelInfo).GetProperty("ExtraInfo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(IDictionary<string, object>), System.Array.Empty<System.Type>(), null)
        };
        properties[4] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

        return properties;
    }

    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<ProjectorInfo> ProjectorInfo
    {
        get => _ProjectorInfo ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<ProjectorInfo>)Options.GetTypeInfo(typeof(ProjectorInfo));
    }

    /// <summary>
    /// Same structure as Create_ModelInfo; only extension data is declared for ProjectorInfo.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<ProjectorInfo> Create_ProjectorInfo(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<ProjectorInfo>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<ProjectorInfo> jsonTypeInfo))
        {
            var objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<ProjectorInfo>
            {
                ObjectCreator = () => new ProjectorInfo(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => ProjectorInfoPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(ProjectorInfo).GetConstructor(
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                    null,
                    System.Array.Empty<System.Type>(),
                    null),
                SerializeHandler = null
            };

            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<ProjectorInfo>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ProjectorInfoPropInit(JsonSerializerOptions options)
    {
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

        // ProjectorInfo has no named members, so every JSON member lands in this extension-data
        // dictionary.
        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<IDictionary<string, object>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(ProjectorInfo),
            Converter = null,
            Getter = static obj => ((ProjectorInfo)obj).ExtraInfo,
            Setter = static (obj, value) => ((ProjectorInfo)obj).ExtraInfo = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = true,
            NumberHandling = null,
            PropertyName = "ExtraInfo",
            JsonPropertyName = null,
            AttributeProviderFactory = () => typeof(ProjectorInfo).GetProperty("ExtraInfo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(IDictionary<string, object>), System.Array.Empty<System.Type>(), null)
        };
        properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        return properties;
    }

    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<PullModelRequest> PullModelRequest
    {
        get => _PullModelRequest ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<PullModelRequest>)Options.GetTypeInfo(typeof(PullModelRequest));
    }

    /// <summary>
    /// Unlike the info types, requests get a fast-path SerializeHandler because they are only
    /// written, never read back in bulk.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<PullModelRequest> Create_PullModelRequest(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<PullModelRequest>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<PullModelRequest> jsonTypeInfo))
        {
            var objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<PullModelRequest>
            {
                ObjectCreator = () => new PullModelRequest(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => PullModelRequestPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(PullModelRequest).GetConstructor(
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                    null,
                    System.Array.Empty<System.Type>(),
                    null),
                SerializeHandler = PullModelRequestSerializeHandler
            };

            jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<PullModelRequest>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PullModelRequestPropInit(JsonSerializerOptions options)
    {
        // Four slots: three declared here and one, CustomHeaders, inherited from OllamaRequest.
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

        // "model" carries the name of the model to download; it has no ignore condition, so a null
        // name is written as JSON null.
        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(PullModelRequest),
            Converter = null,
            Getter = static obj => ((PullModelRequest)obj).Model,
            Setter = static (obj, value) => ((PullModelRequest)obj).Model = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Model",
            JsonPropertyName = "model",
            AttributeProviderFactory = () => typeof(PullModelRequest).GetProperty("Model", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(string), System.Array.Empty<System.Type>(), null)
        };
        properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

        // WhenWritingNull omits "insecure" when unset, so the server gets no key rather than an
        // explicit null.
        var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(PullModelRequest),
            Converter = null,
            Getter = static obj => ((PullModelRequest)obj).Insecure,
            Setter = static (obj, value) => ((PullModelRequest)obj).Insecure = value,
            IgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Insecure",
            JsonPropertyName = "insecure",
            AttributeProviderFactory = () => typeof(PullModelRequest).GetProperty("Insecure", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(bool?), System.Array.Empty<System.Type>(), null)
        };
        properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

        // As with Insecure, a null Stream leaves "stream" out of the request body entirely.
        var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(PullModelRequest),
            Converter = null,
            Getter = static obj => ((PullModelRequest)obj).Stream,
            Setter = static (obj, value) => ((PullModelRequest)obj).Stream = value,
            IgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Stream",
            JsonPropertyName = "stream",
            AttributeProviderFactory = () => typeof(PullModelRequest).GetProperty("Stream", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(bool?), System.Array.Empty<System.Type>(), null)
        };
        properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

        var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<Dictionary<string, string>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(OllamaRequest),
            Converter = null,
            Getter = static obj => ((OllamaRequest)obj).CustomHeaders,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "CustomHeaders",
            JsonPropertyName = null,
            AttributeProviderFactory = () => typeof(OllamaRequest).GetProperty("CustomHeaders", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, typeof(Dictionary<string, string>), System.Array.Empty<System.Type>(), null)
        };
        // CustomHeaders is declared on OllamaRequest, so getter and attribute lookup cast to the
        // base type; with no JsonPropertyName it uses the CLR name under the active naming policy,
        // and with no setter it is written but never assigned when reading.
        properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
        // Marks the getter as never returning null, so a null CustomHeaders is treated as a
        // contract break rather than written as JSON null.
        properties[3].IsGetNullable = false;
        return properties;
    }
}

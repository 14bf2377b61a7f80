/*
 * Holds the JSON shapes exchanged with the Ollama server, each bound to its wire name by
 * JsonPropertyName so snake_case and dotted keys map onto C# properties. Model listings, running
 * models, embeddings and show-model metadata come back as these types, and pulls and embeddings go
 * out as request bodies that inherit their custom headers from OllamaRequest. Optional request
 * fields marked WhenWritingNull are left out of the body while unset. Open-ended metadata keys are
 * caught in extension-data dictionaries rather than typed properties.
 */
using System.Text.Json.Serialization;

namespace OllamaSharp.Models;

/// <summary>
/// The server's error answer, {"error": "..."}.
/// </summary>
public class ErrorResponse
{
    /// <summary>
    /// Message stays null when the JSON has no "error" key; OllamaApiClient then falls back to a
    /// message built from the status code and raw body.
    /// </summary>
    [JsonPropertyName("error")]
    public string? Message { get; set; }
}

public class Details
{
    [JsonPropertyName("parent_model")]
    public string? ParentModel { get; set; }

    [JsonPropertyName("format")]
    public string? Format { get; set; }

    [JsonPropertyName("family")]
    public string? Family { get; set; }

    [JsonPropertyName("families")]
    public string[]? Families { get; set; }

    [JsonPropertyName("parameter_size")]
    public string? ParameterSize { get; set; }

    [JsonPropertyName("quantization_level")]
    public string? QuantizationLevel { get; set; }
}

public class Model
{
    /// <summary>
    /// Name, Digest and Details are non-nullable only to the compiler through null!, so a JSON
    /// object lacking those keys still leaves them null.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = null!;

    [JsonPropertyName("model")]
    public string? ModelName { get; set; }

    /// <summary>
    /// A missing modified_at leaves DateTime.MinValue, because the property is not nullable.
    /// </summary>
    [JsonPropertyName("modified_at")]
    public DateTime ModifiedAt { get; set; }

    [JsonPropertyName("size")]
    public long Size { get; set; }

    [JsonPropertyName("digest")]
    public string Digest { get; set; } = null!;

    [JsonPropertyName("details")]
    public Details Details { get; set; } = null!;
}

/// <summary>
/// A running model has every Model field plus its VRAM use and expiry time.
/// </summary>
public class RunningModel : Model
{
    [JsonPropertyName("size_vram")]
    public long SizeVram { get; set; }

    [JsonPropertyName("expires_at")]
    public DateTime ExpiresAt { get; set; }
}

public class ListModelsResponse
{
    [JsonPropertyName("models")]
    public Model[] Models { get; set; } = null!;
}

/// <summary>
/// Skip ignores keys with no matching property even if the serializer options are set to disallow
/// unmapped members, because the type-level attribute takes precedence.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Skip)]
public class ListRunningModelsResponse
{
    [JsonPropertyName("models")]
    public RunningModel[] RunningModels { get; set; } = null!;
}

public class Logprob
{
    [JsonPropertyName("token")]
    public string? Token { get; set; }

    [JsonPropertyName("logprob")]
    public double? LogProbability { get; set; }

    [JsonPropertyName("bytes")]
    public int[]? Bytes { get; set; }

    /// <summary>
    /// Each alternative token at a position has the same Logprob shape, so the type nests inside
    /// itself.
    /// </summary>
    [JsonPropertyName("top_logprobs")]
    public IEnumerable<Logprob>? TopLogprobs { get; set; }
}

public class ModelInfo
{
    [JsonPropertyName("general.architecture")]
    public string? Architecture { get; set; }

    [JsonPropertyName("general.file_type")]
    public int? FileType { get; set; }

    [JsonPropertyName("general.parameter_count")]
    public long? ParameterCount { get; set; }

    [JsonPropertyName("general.quantization_version")]
    public int? QuantizationVersion { get; set; }

    /// <summary>
    /// Every key not matched by the four general.* properties lands here, for example
    /// "llama.context_length": 4096 as a JsonElement value; if the object has no other keys the
    /// dictionary stays null.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, object> ExtraInfo { get; set; } = null!;
}

public class ProjectorInfo
{
    /// <summary>
    /// With no mapped properties, every key of projector_info is collected here.
    /// </summary>
    [JsonExtensionData]
    public IDictionary<string, object> ExtraInfo { get; set; } = null!;
}

// Types the serialization context lists that the client does not use; of ShowModelResponse only the
// members that carry ModelInfo and ProjectorInfo, whose metadata the context holds, are kept.
public class ShowModelRequest;

public class ShowModelResponse
{
    [JsonPropertyName("model_info")]
    public ModelInfo Info { get; set; } = null!;

    /// <summary>
    /// Null when the response has no projector_info key.
    /// </summary>
    [JsonPropertyName("projector_info")]
    public ProjectorInfo? Projector { get; set; }
}

public class DeleteModelRequest;

public class CreateModelRequest;

public class CreateModelResponse;

public class PullModelRequest : OllamaRequest
{
    [JsonPropertyName("model")]
    public string? Model { get; set; }

    [JsonPropertyName("insecure")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Insecure { get; set; }

    [JsonPropertyName("stream")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Stream { get; set; }
}

public class PullModelResponse;

public class PushModelRequest;

public class PushModelResponse;

public class EmbedRequest : OllamaRequest
{
    [JsonPropertyName("model")]
    public string Model { get; set; } = null!;

    [JsonPropertyName("input")]
    public List<string> Input { get; set; } = null!;

    /// <summary>
    /// Unlike the fields below, Options has no ignore condition of its own, so whether a null is
    /// written depends on the serializer options.
    /// </summary>
    [JsonPropertyName("options")]
    public RequestOptions? Options { get; set; }

    [JsonPropertyName("keep_alive")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? KeepAlive { get; set; }

    [JsonPropertyName("truncate")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Truncate { get; set; }

    [JsonPropertyName("dimensions")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Dimensions { get; set; }
}

public class EmbedResponse
{
    [JsonPropertyName("embeddings")]
    public List<float[]> Embeddings { get; set; } = null!;

    [JsonPropertyName("total_duration")]
    public long? TotalDuration { get; set; }

    [JsonPropertyName("load_duration")]
    public long? LoadDuration { get; set; }

    [JsonPropertyName("prompt_eval_count")]
    public int? PromptEvalCount { get; set; }
}

#nullable enable
namespace OllamaSharp.Models
{
	internal partial class JsonSourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
	{
		private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.ListRunningModelsResponse> Create_ListRunningModelsResponse(global::System.Text.Json.JsonSerializerOptions options)
		{
			if (!TryGetTypeInfoForRuntimeCustomConverter<global::OllamaSharp.Models.ListRunningModelsResponse>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.ListRunningModelsResponse> jsonTypeInfo))
			{
				var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::OllamaSharp.Models.ListRunningModelsResponse>
				{
					ObjectCreator = static () => new global::OllamaSharp.Models.ListRunningModelsResponse(),
					PropertyMetadataInitializer = _ => ListRunningModelsResponsePropInit(options),
					ConstructorAttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.ListRunningModelsResponse).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
					SerializeHandler = ListRunningModelsResponseSerializeHandler
				};

				jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
				jsonTypeInfo.NumberHandling = null;
				jsonTypeInfo.UnmappedMemberHandling = global::System.Text.Json.Serialization.JsonUnmappedMemberHandling.Skip;
			}

			jsonTypeInfo.OriginatingResolver = this;
			return jsonTypeInfo;
		}
		private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ListRunningModelsResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
		{
			var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

			var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::OllamaSharp.Models.RunningModel[]>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::OllamaSharp.Models.ListRunningModelsResponse),
				Converter = null,
				Getter = static obj => ((global::OllamaSharp.Models.ListRunningModelsResponse)obj).RunningModels,
				Setter = static (obj, value) => ((global::OllamaSharp.Models.ListRunningModelsResponse)obj).RunningModels = value!,
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "RunningModels",
				JsonPropertyName = "models",
				AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.ListRunningModelsResponse).GetProperty("RunningModels", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::OllamaSharp.Models.RunningModel[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
			};
			properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
			properties[0].IsGetNullable = false;
			properties[0].IsSetNullable = false;

			return properties;
		}
		private void ListRunningModelsResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::OllamaSharp.Models.ListRunningModelsResponse? value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}
			writer.WriteStartObject();
			writer.WritePropertyName(PropName_models);
			RunningModelArraySerializeHandler(writer, value.RunningModels);
			writer.WriteEndObject();
		}

		public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.Logprob> Logprob
		{
			get => _Logprob ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.Logprob>)Options.GetTypeInfo(typeof(global::OllamaSharp.Models.Logprob));
		}

		private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.Logprob> Create_Logprob(global::System.Text.Json.JsonSerializerOptions options)
		{
			if (!TryGetTypeInfoForRuntimeCustomConverter<global::OllamaSharp.Models.Logprob>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.Logprob> jsonTypeInfo))
			{
				var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::OllamaSharp.Models.Logprob>
				{
					ObjectCreator = static () => new global::OllamaSharp.Models.Logprob(),
					PropertyMetadataInitializer = _ => LogprobPropInit(options),
					ConstructorAttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Logprob).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
					SerializeHandler = LogprobSerializeHandler
				};

				jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
				jsonTypeInfo.NumberHandling = null;
			}

			jsonTypeInfo.OriginatingResolver = this;
			return jsonTypeInfo;
		}
		private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] LogprobPropInit(global::System.Text.Json.JsonSerializerOptions options)
		{
			var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

			var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::OllamaSharp.Models.Logprob),
				Converter = null,
				Getter = static obj => ((global::OllamaSharp.Models.Logprob)obj).Token,
				Setter = static (obj, value) => ((global::OllamaSharp.Models.Logprob)obj).Token = value!,
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Token",
				JsonPropertyName = "token",
				AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Logprob).GetProperty("Token", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
			};
			properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

			var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double?>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::OllamaSharp.Models.Logprob),
				Converter = null,
				Getter = static obj => ((global::OllamaSharp.Models.Logprob)obj).LogProbability,
				Setter = static (obj, value) => ((global::OllamaSharp.Models.Logprob)obj).LogProbability = value,
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "LogProbability",
				JsonPropertyName = "logprob",
				AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Logprob).GetProperty("LogProbability", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(double?), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
			};
			properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

			var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int[]>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::OllamaSharp.Models.Logprob),
				Converter = null,
				Getter = static obj => ((global::OllamaSharp.Models.Logprob)obj).Bytes,
				Setter = static (obj, value) => ((global::OllamaSharp.Models.Logprob)obj).Bytes = value!,
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Bytes",
				JsonPropertyName = "bytes",
				AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Logprob).GetProperty("Bytes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(int[]), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
			};
			properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

			var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IEnumerable<global::OllamaSharp.Models.Logprob>?>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::OllamaSharp.Models.Logprob),
				Converter = null,
				Getter = static obj => ((global::OllamaSharp.Models.Logprob)obj).TopLogprobs,
				Setter = static (obj, value) => ((global::OllamaSharp.Models.Logprob)obj).TopLogprobs = value!,
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "TopLogprobs",
				JsonPropertyName = "top_logprobs",
				AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Logprob).GetProperty("TopLogprobs", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.Collections.Generic.IEnumerable<global::OllamaSharp.Models.Logprob>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
			};
			properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

			return properties;
		}
		private void LogprobSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::OllamaSharp.Models.Logprob? value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}
			writer.WriteStartObject();
			writer.WriteString(PropName_token, value.Token);
			writer.WritePropertyName(PropName_logprob);
			global::System.Text.Json.JsonSerializer.Serialize(writer, value.LogProbability, NullableDouble);
			writer.WritePropertyName(PropName_bytes);
			Int32ArraySerializeHandler(writer, value.Bytes);
			writer.WritePropertyName(PropName_top_logprobs);
			IEnumerableLogprobSerializeHandler(writer, value.TopLogprobs);
			writer.WriteEndObject();
		}

		public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.Model> Model
		{
			get => _Model ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.Model>)Options.GetTypeInfo(typeof(global::OllamaSharp.Models.Model));
		}

		private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.Model> Create_Model(global::System.Text.Json.JsonSerializerOptions options)
		{
			if (!TryGetTypeInfoForRuntimeCustomConverter<global::OllamaSharp.Models.Model>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::OllamaSharp.Models.Model> jsonTypeInfo))
			{
				var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::OllamaSharp.Models.Model>
				{
					ObjectCreator = static () => new global::OllamaSharp.Models.Model(),
					PropertyMetadataInitializer = _ => ModelPropInit(options),
					ConstructorAttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Model).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
					SerializeHandler = ModelSerializeHandler
				};

				jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
				jsonTypeInfo.NumberHandling = null;
			}

			jsonTypeInfo.OriginatingResolver = this;
			return jsonTypeInfo;
		}
		private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ModelPropInit(global::System.Text.Json.JsonSerializerOptions options)
		{
			var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

			var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::OllamaSharp.Models.Model),
				Converter = null,
				Getter = static obj => ((global::OllamaSharp.Models.Model)obj).Name,
				Setter = static (obj, value) => ((global::OllamaSharp.Models.Model)obj).Name = value!,
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Name",
				JsonPropertyName = "name",
				AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Model).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
			};
			properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
			properties[0].IsGetNullable = false;
			properties[0].IsSetNullable = false;

			var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::OllamaSharp.Models.Model),
				Converter = null,
				Getter = static obj => ((global::OllamaSharp.Models.Model)obj).ModelName,
				Setter = static (obj, value) => ((global::OllamaSharp.Models.Model)obj).ModelName = value!,
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "ModelName",
				JsonPropertyName = "model",
				AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Model).GetProperty("ModelName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
			};
			properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

			var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTime>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::OllamaSharp.Models.Model),
				Converter = null,
				Getter = static obj => ((global::OllamaSharp.Models.Model)obj).ModifiedAt,
				Setter = static (obj, value) => ((global::OllamaSharp.Models.Model)obj).ModifiedAt = value,
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "ModifiedAt",
				JsonPropertyName = "modified_at",
				AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Model).GetProperty("ModifiedAt", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::System.DateTime), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
			};
			properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

			var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::OllamaSharp.Models.Model),
				Converter = null,
				Getter = static obj => ((global::OllamaSharp.Models.Model)obj).Size,
				Setter = static (obj, value) => ((global::OllamaSharp.Models.Model)obj).Size = value,
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Size",
				JsonPropertyName = "size",
				AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Model).GetProperty("Size", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(long), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
			};
			properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

			var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::OllamaSharp.Models.Model),
				Converter = null,
				Getter = static obj => ((global::OllamaSharp.Models.Model)obj).Digest,
				Setter = static (obj, value) => ((global::OllamaSharp.Models.Model)obj).Digest = value!,
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Digest",
				JsonPropertyName = "digest",
				AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Model).GetProperty("Digest", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
			};
			properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
			properties[4].IsGetNullable = false;
			properties[4].IsSetNullable = false;

			var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::OllamaSharp.Models.Details>
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::OllamaSharp.Models.Model),
				Converter = null,
				Getter = static obj => ((global::OllamaSharp.Models.Model)obj).Details,
				Setter = static (obj, value) => ((global::OllamaSharp.Models.Model)obj).Details = value!,
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Details",
				JsonPropertyName = "details",
				AttributeProviderFactory = static () => typeof(global::OllamaSharp.Models.Model).GetProperty("Details", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, returnType: typeof(global::OllamaSharp.Models.Details), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
			};
			properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
			properties[5].IsGetNullable = false;
			properties[5].IsSetNullable = false;

			return properties;
		}
		private void ModelSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::OllamaSharp.Models.Model? value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}
			writer.WriteStartObject();
			writer.WriteString(PropName_name, value.Name);
			writer.WriteString(PropName_model, value.ModelName);
			writer.WriteString(PropName_modified_at, value.ModifiedAt);
			writer.WriteNumber(PropName_size, value.Size);
			writer.WriteString(PropName_digest, value.Digest);
			writer.WritePropertyName(PropName_details);
			DetailsSerializeHandler(writer, value.Details);
			writer.WriteEndObject();
		}
	}
}
#nullable disable

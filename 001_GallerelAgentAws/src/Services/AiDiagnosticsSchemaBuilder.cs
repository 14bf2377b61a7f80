/*
 * The AI Diagnostics tab of the remote configuration form, bound to the AiDiagnostics section of the
 * settings document, and the list of AI providers that ChatClientFactory accepts.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using static Gallerel.Agent.Aws.Services.RemoteConfigJsonService;

namespace Gallerel.Agent.Aws.Services;

/// <summary>
/// Field paths such as "AiDiagnostics.Enabled" are dotted paths into the settings, and the schema
/// list and the provider dictionary are built anew on each call, so a caller that changes what it
/// gets does not change what later callers get.
/// </summary>
public static class AiDiagnosticsSchemaBuilder
{
	/// <summary>
	/// The label is HTML: an icon element ahead of the text. It has to be shown as markup, not as
	/// escaped text.
	/// </summary>
	public static string GetTabLabel() => "<i class=\"far fa-robot\"></i> AI Diagnostics";

	/// <summary>
	/// Provider keys as ChatClientFactory looks them up (lower-cased), with their labels.
	/// </summary>
	public static Dictionary<string, string> GetAiProviders() => new()
	{
		{ "Azure", "Azure OpenAI" },
		{ "OpenAI", "OpenAI" },
		{ "Ollama", "Ollama" }
	};

	/// <summary>
	/// Only Provider and DeploymentOrModel take AttributeShowRequiredOnCheckbox tied to the Enabled
	/// path. Endpoint and ApiKey are never required, because, as their help texts say, each is used
	/// by only some providers. The provider select's expression stores each dictionary key as the
	/// value and shows the dictionary value as the label. The interval must lie between 60 and
	/// 86400 seconds, that is, from one minute to one day.
	/// </summary>
	public static List<ISchema> GetSchema() =>
	[
		new SchemaCheckboxOverrideWithTestId("AiDiagnostics.Enabled", "Enable AI Diagnostics",
			"When checked, the agent's diagnostic log is scanned and warnings and errors are analysed by the AI provider",
			testId: "Gallerel.Agent.Aws-checkbox-aidiagnostics-enabled"),
		new SchemaSelectAttrMsgs("AiDiagnostics.Provider", "Provider", "The AI provider that analyses the log",
			"key as value for (key,value) in $AutoField.values.AiProviders",
			new AttributeShowRequiredOnCheckbox("AiDiagnostics.Enabled", true), new MessageRequired { Required = "Please select the AI provider" }),
		new SchemaInputAttrMsgsWithTestId("AiDiagnostics.Endpoint", FieldType.Text1Line, "Endpoint",
			"The endpoint of the provider (Azure OpenAI and Ollama)",
			new AttributeRequired { Required = false }, new MessageRequired(), "Gallerel.Agent.Aws-input-aidiagnostics-endpoint"),
		new SchemaInputAttrMsgsWithTestId("AiDiagnostics.ApiKey", FieldType.Secret, "API Key",
			"The API key of the provider (Azure OpenAI and OpenAI). Stored protected",
			new AttributeRequired { Required = false }, new MessageRequired(), "Gallerel.Agent.Aws-input-aidiagnostics-apikey"),
		new SchemaInputAttrMsgsWithTestId("AiDiagnostics.DeploymentOrModel", FieldType.Text1Line, "Deployment or Model",
			"The deployment name (Azure OpenAI) or the model name (OpenAI, Ollama)",
			new AttributeShowRequiredOnCheckbox("AiDiagnostics.Enabled", true), new MessageRequired { Required = "The deployment or model is required" },
			"Gallerel.Agent.Aws-input-aidiagnostics-model"),
		new SchemaInputAttrMsgsWithTestId("AiDiagnostics.IntervalInSeconds", FieldType.Number, "Scan Interval (seconds)",
			"How often the diagnostic log is scanned",
			new AttributeRequiredMaxMin { Required = true, Min = 60, Max = 86400 }, new MessageRequired { Required = "The scan interval is required" },
			"Gallerel.Agent.Aws-input-aidiagnostics-interval")
	];
}

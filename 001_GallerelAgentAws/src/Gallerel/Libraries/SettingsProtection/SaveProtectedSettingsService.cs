/*
 * Turns settings models, or a whole SettingsRoot, into the JSON of the settings document and
 * writes it. Static lists are built once by reflection over the types marked with
 * SettingsSectionAttribute: their order, the top-level keys each one contributes, and the paths of
 * values marked with ProtectAttribute. Saving one model reads the persisted file and replaces that
 * model's section. Finish then protects every value on a protected path and orders the keys, and
 * WriteAsync replaces the file under the document's lock and reloads the configuration.
 * AddProtectedSettings binds the same sections as options, so saved changes reach them after the
 * reload.
 */
using System.Collections;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Writes settings models into the settings document: each model under the key its
/// <see cref="SettingsSectionAttribute"/> names (or, for a root object, its properties at the root),
/// sections in their Order, every <see cref="ProtectAttribute"/> value protected. After a save the
/// configuration is reloaded, so the options the agent reads hold the change.
/// </summary>
public class SaveProtectedSettingsService(SettingsDocument document, IConfiguration configuration) : ISaveProtectedSettingsService
{
    private static readonly JsonSerializerOptions Options = SettingsJsonSerializerOptions.JsonSerializerOptions;

    /// <summary>
    /// Only types in the attribute's own assembly are scanned; types without the attribute give
    /// null and are dropped, and the stable OrderBy keeps equal Orders in the order GetTypes
    /// returned.
    /// </summary>
    private static readonly List<(Type Type, SettingsSectionAttribute Section)> Sections = typeof(SettingsSectionAttribute).Assembly.GetTypes()
        .Select(type => (Type: type, Section: type.GetCustomAttribute<SettingsSectionAttribute>()!))
        .Where(pair => pair.Section != null)
        .OrderBy(pair => pair.Section.Order)
        .ToList();

    /// <summary>
    /// Paths of the protected values, e.g. ["Settings","Monitoring","Accounts","*","SecretAccessKey"].
    /// </summary>
    private static readonly List<string[]> ProtectedPaths = Sections
        .SelectMany(pair => FindProtectedPaths(pair.Type, pair.Section.RootObject ? [] : [pair.Section.Key], 0))
        .ToList();

    /// <summary>
    /// The document's top-level keys in section order: a section's key, or a root object's properties.
    /// </summary>
    private static readonly List<string> SectionKeys = Sections
        .SelectMany(pair => pair.Section.RootObject
            ? pair.Type.GetProperties().Where(p => p.GetCustomAttribute<System.Text.Json.Serialization.JsonIgnoreAttribute>() == null).Select(p => p.Name)
            : [pair.Section.Key])
        .ToList();

    /// <summary>
    /// The whole root is written instead of being merged into the file, so the document becomes
    /// exactly this root.
    /// </summary>
    public Task SaveAsync(SettingsRoot settingsRoot) => WriteAsync(Serialize(settingsRoot));

    /// <summary>
    /// JsonExtensionData writes each kept section as a top-level property beside Version and
    /// Serilog, so Finish works on one flat object.
    /// </summary>
    public string Serialize(SettingsRoot settingsRoot)
        => Finish(JsonSerializer.SerializeToNode(settingsRoot, Options)!.AsObject());

    /// <summary>
    /// Returns the raw text on disk, with protected values still protected.
    /// </summary>
    public async Task<string> ReadPersistedAsync() => await File.ReadAllTextAsync(document.Path).ConfigureAwait(false);

    /// <summary>
    /// Each single-model save replaces only that model's section or root properties; every other
    /// key of the persisted document stays as read.
    /// </summary>
    public Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel) => SaveModelsAsync(environmentSettingsModel);

    public Task SaveAsync(VersionSettingsModel versionSettingsModel) => SaveModelsAsync(versionSettingsModel);

    public Task SaveAsync(SecretManagementModel secretManagementModel) => SaveModelsAsync(secretManagementModel);

    public Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel) => SaveModelsAsync(aiDiagnosticsSettingsModel);

    public Task SaveAsync(SerilogSettingsModel serilogSettingsModel) => SaveModelsAsync(serilogSettingsModel);

    public Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel) => SaveModelsAsync(connectionStringsSettingsModel);

    public Task SaveAsync(AgentSettingsModel agentSettingsModel) => SaveModelsAsync(agentSettingsModel);

    public Task SaveAsync(RelaySettings relaySettings) => SaveModelsAsync(relaySettings);

    public Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel) => SaveModelsAsync(allowedHostsSettingsModel);

    public Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel)
        => SaveModelsAsync(environmentSettingsModel, versionSettingsModel, secretManagementModel, aiDiagnosticsSettingsModel, serilogSettingsModel, connectionStringsSettingsModel, agentSettingsModel, relaySettings, allowedHostsSettingsModel);

    /// <summary>
    /// Builds a document from the given models alone, starting from an empty object, and writes
    /// nothing.
    /// </summary>
    public string Serialize(EnvironmentSettingsModel environmentSettingsModel, VersionSettingsModel versionSettingsModel, SecretManagementModel secretManagementModel, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, SerilogSettingsModel serilogSettingsModel, ConnectionStringsSettingsModel connectionStringsSettingsModel, AgentSettingsModel agentSettingsModel, RelaySettings relaySettings, AllowedHostsSettingsModel allowedHostsSettingsModel)
        => Merge(new JsonObject(), environmentSettingsModel, versionSettingsModel, secretManagementModel, aiDiagnosticsSettingsModel, serilogSettingsModel, connectionStringsSettingsModel, agentSettingsModel, relaySettings, allowedHostsSettingsModel);

    private async Task SaveModelsAsync(params object[] models)
    {
        // A file holding the JSON literal null becomes an empty object; an empty or invalid file
        // makes Parse throw.
        var persisted = JsonNode.Parse(await ReadPersistedAsync().ConfigureAwait(false))?.AsObject() ?? [];
        await WriteAsync(Merge(persisted, models)).ConfigureAwait(false);
    }

    private string Merge(JsonObject root, params object[] models)
    {
        foreach (var model in models)
        {
            // First throws if the model's type has no SettingsSectionAttribute among the scanned
            // types.
            var section = Sections.First(pair => pair.Type == model.GetType()).Section;
            var node = JsonSerializer.SerializeToNode(model, model.GetType(), Options)!.AsObject();
            if (section.RootObject)
            {
                // Root-object properties go to the document root, e.g. EnvironmentSettingsModel
                // writes a top-level Environment key. Each one is removed from the serialized node
                // first, because a JsonNode can belong to only one parent.
                foreach (var property in node.ToList())
                {
                    node.Remove(property.Key);
                    root[property.Key] = property.Value;
                }
            }
            else
            {
                // The model's node replaces the whole existing value under the key, so properties
                // the model lacks are dropped from that section.
                root[section.Key] = node;
            }
        }

        return Finish(root);
    }

    /// <summary>
    /// Protects the protected values and puts the known sections in their order, the rest after.
    /// </summary>
    private string Finish(JsonObject root)
    {
        // The SecretManagement section being saved is used, or defaults when it is missing, so a
        // changed store takes effect in this very save.
        var secretManagement = root["SecretManagement"]?.Deserialize<SecretManagementModel>(Options) ?? new SecretManagementModel();
        var protector = new SettingsValueProtector(secretManagement, document.BaseDirectory);
        foreach (var path in ProtectedPaths)
        {
            ProtectAt(root, path, 0, protector);
        }

        var ordered = new JsonObject();
        // Known keys sort by their index in SectionKeys, matched case-sensitively. Unknown keys
        // get int.MaxValue and, because OrderBy is stable, follow in their current order. E.g.
        // with Environment at 0 and Version at 1, {Custom, Version, Environment} is written as
        // Environment, Version, Custom.
        foreach (var property in root.OrderBy(p => SectionKeys.IndexOf(p.Key) is var i and >= 0 ? i : int.MaxValue).ToList())
        {
            // Removed before being added, since a node can have only one parent.
            root.Remove(property.Key);
            ordered[property.Key] = property.Value;
        }

        return ordered.ToJsonString(Options);
    }

    /// <summary>
    /// Walks the path one segment per level. A "*" takes every property of an object or every item
    /// of an array; other segments match property names ignoring case. At the last segment, string
    /// values are replaced by their protected text. Missing keys, non-string leaves and type
    /// mismatches are passed over.
    /// </summary>
    private static void ProtectAt(JsonNode? node, string[] path, int index, SettingsValueProtector protector)
    {
        if (node == null || index >= path.Length)
            return;

        // Children are collected into a list first, so replacing values later does not change the
        // collection being enumerated.
        var children = node switch
        {
            JsonObject obj when path[index] == "*" => obj.Select(p => (Parent: (JsonNode)obj, Key: (object)p.Key)).ToList(),
            JsonObject obj => obj.Where(p => string.Equals(p.Key, path[index], StringComparison.OrdinalIgnoreCase)).Select(p => (Parent: (JsonNode)obj, Key: (object)p.Key)).ToList(),
            JsonArray array when path[index] == "*" => Enumerable.Range(0, array.Count).Select(i => (Parent: (JsonNode)array, Key: (object)i)).ToList(),
            _ => []
        };

        foreach (var (parent, key) in children)
        {
            var child = key is int i ? parent[i] : parent[(string)key];
            if (index < path.Length - 1)
            {
                ProtectAt(child, path, index + 1, protector);
            }
            else if (child is JsonValue value && value.TryGetValue<string>(out var text))
            {
                // Protect leaves protected and empty strings unchanged, so values read back from
                // the file are not wrapped again.
                var protectedText = protector.Protect(text);
                if (key is int position) parent[position] = protectedText; else parent[(string)key] = protectedText;
            }
        }
    }

    /// <summary>
    /// Builds paths from C# property names, which ProtectAt matches ignoring case, e.g.
    /// ["AiDiagnostics","ApiKey"]. It descends at most 8 levels, and only into classes whose
    /// namespace starts with Gallerel. A List&lt;T&gt; adds a "*" segment for its items, a marked
    /// dictionary ends in "*" so each of its values is protected, and unmarked dictionaries and
    /// strings are not entered.
    /// </summary>
    private static IEnumerable<string[]> FindProtectedPaths(Type type, string[] prefix, int depth)
    {
        if (depth > 8)
            yield break;

        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var path = prefix.Append(property.Name).ToArray();
            var propertyType = property.PropertyType;
            var isDictionary = propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Dictionary<,>);
            if (property.GetCustomAttribute<ProtectAttribute>() != null)
            {
                yield return isDictionary ? [.. path, "*"] : path;
                continue;
            }

            var elementType = propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(List<>) ? propertyType.GetGenericArguments()[0] : null;
            var nested = elementType ?? propertyType;
            if (nested == typeof(string) || !nested.IsClass || isDictionary || nested.Namespace?.StartsWith("Gallerel") != true)
                continue;

            foreach (var found in FindProtectedPaths(nested, elementType != null ? [.. path, "*"] : path, depth + 1))
                yield return found;
        }
    }

    private async Task WriteAsync(string json)
    {
        // The document is a singleton, so its one-slot semaphore lets only one write run at a time
        // across all scoped services.
        await document.Lock.WaitAsync().ConfigureAwait(false);
        try
        {
            // The full text is written to a .tmp file first and then moved over the document, so
            // the file's watchers and readers see the whole old or the whole new content.
            var temporary = document.Path + ".tmp";
            await File.WriteAllTextAsync(temporary, json).ConfigureAwait(false);
            File.Move(temporary, document.Path, true);
        }
        finally
        {
            document.Lock.Release();
        }

        (configuration as IConfigurationRoot)?.Reload();
    }
}

/// <summary>
/// Where the settings document is.
/// </summary>
public class SettingsDocument(string baseDirectory, string fileName)
{
    public string BaseDirectory { get; } = baseDirectory;

    public string Path { get; } = System.IO.Path.Combine(baseDirectory, fileName);

    /// <summary>
    /// Count 1 makes this a mutex that can be awaited, unlike lock.
    /// </summary>
    public SemaphoreSlim Lock { get; } = new(1, 1);
}

public static class SettingsServiceCollectionExtensions
{
    /// <summary>
    /// Binds every settings model to the section its <see cref="SettingsSectionAttribute"/> names,
    /// and adds the settings service over the document.
    /// </summary>
    public static IServiceCollection AddProtectedSettings(this IServiceCollection services, IConfiguration configuration, SettingsDocument document)
    {
        // Configure<T>(IServiceCollection, IConfiguration) is fetched by reflection so it can be
        // closed over each section type found at runtime.
        var configure = typeof(OptionsConfigurationServiceCollectionExtensions).GetMethod(
            nameof(OptionsConfigurationServiceCollectionExtensions.Configure), [typeof(IServiceCollection), typeof(IConfiguration)])!;
        foreach (var type in typeof(SettingsSectionAttribute).Assembly.GetTypes())
        {
            var section = type.GetCustomAttribute<SettingsSectionAttribute>();
            // A root object binds against the whole configuration, so e.g.
            // VersionSettingsModel.Version reads the top-level Version key.
            if (section != null)
                configure.MakeGenericMethod(type).Invoke(null, [services, section.RootObject ? configuration : configuration.GetSection(section.Key)]);
        }

        services.AddSingleton(document);
        // Scoped, while the document and its lock it depends on are singletons.
        services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsService>();
        return services;
    }
}

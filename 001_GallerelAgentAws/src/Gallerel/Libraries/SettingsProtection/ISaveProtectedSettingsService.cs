using System.Threading.Tasks;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Protects one or more settings model instances, serializes them to JSON, and persists the result.
/// </summary>
public interface ISaveProtectedSettingsService
{
    /// <summary>
    /// Serializes all model instances to protected JSON and saves them to the settings store.
    /// </summary>
    Task SaveAsync(SettingsRoot settingsRoot);

    /// <summary>
    /// Serializes all model instances to protected JSON without saving them.
    /// </summary>
    string Serialize(SettingsRoot settingsRoot);

    /// <summary>
    /// Asynchronously reads the persisted settings JSON.
    /// </summary>
    Task<string> ReadPersistedAsync();

    /// <summary>
    /// Asynchronously protects the model and saves it to the settings store.
    /// </summary>
    Task SaveAsync(EnvironmentSettingsModel environmentSettingsModel);

    /// <summary>
    /// Asynchronously protects the model and saves it to the settings store.
    /// </summary>
    Task SaveAsync(VersionSettingsModel versionSettingsModel);

    /// <summary>
    /// Asynchronously protects the model and saves it to the settings store.
    /// </summary>
    Task SaveAsync(SecretManagementModel secretManagementModel);

    /// <summary>
    /// Asynchronously protects the model and saves it to the settings store.
    /// </summary>
    Task SaveAsync(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel);

    /// <summary>
    /// Asynchronously protects the model and saves it to the settings store.
    /// </summary>
    Task SaveAsync(SerilogSettingsModel serilogSettingsModel);

    /// <summary>
    /// Asynchronously protects the model and saves it to the settings store.
    /// </summary>
    Task SaveAsync(ConnectionStringsSettingsModel connectionStringsSettingsModel);

    /// <summary>
    /// Asynchronously protects the model and saves it to the settings store.
    /// </summary>
    Task SaveAsync(AgentSettingsModel agentSettingsModel);

    /// <summary>
    /// Asynchronously saves the Relay settings to the settings store.
    /// </summary>
    Task SaveAsync(RelaySettings relaySettings);

    /// <summary>
    /// Asynchronously saves the allowed hosts settings to the settings store.
    /// </summary>
    Task SaveAsync(AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Asynchronously protects each supplied model instance, serializes them all together,
    /// and persists the result as a single batch.
    /// </summary>
    Task SaveAsync(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel,
        RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel);

    /// <summary>
    /// Serializes all model instances to JSON without saving them.
    /// </summary>
    string Serialize(
        EnvironmentSettingsModel environmentSettingsModel,
        VersionSettingsModel versionSettingsModel,
        SecretManagementModel secretManagementModel,
        AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
        SerilogSettingsModel serilogSettingsModel,
        ConnectionStringsSettingsModel connectionStringsSettingsModel,
        AgentSettingsModel agentSettingsModel,
        RelaySettings relaySettings,
        AllowedHostsSettingsModel allowedHostsSettingsModel);
}

namespace Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// Gives the JSON schema of the agent's remote configuration form.
/// </summary>
public interface IRemoteConfigJsonService
{
    string GetSchema();
}

/// <summary>
/// The agent's check of a settings document posted to remote configuration; each finding carries a
/// code and a message, and none means the document is accepted.
/// </summary>
public delegate IEnumerable<object> RemoteConfigurationValidation(string settingsJson);

using System.Text.Json;
using System.Text.Json.Serialization;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.Agent.Settings;

[SettingsSection(key: "Environment", Order = 1, RootObject = true)]
public class EnvironmentSettingsModel
{
    public string Environment { get; set; } = string.Empty;
}

[SettingsSection(key: "Version", Order = 2, RootObject = true)]
public class VersionSettingsModel
{
    public string Version { get; set; } = string.Empty;
}

[SettingsSection(key: "AiDiagnostics", Order = 4)]
public class AiDiagnosticsSettingsModel
{
    private const int DefaultIntervalInSeconds = 300;

    public bool Enabled { get; set; }

    /// <summary>
    /// Azure (the default), AzureOpenAI, OpenAI or Ollama.
    /// </summary>
    public string? Provider { get; set; }

    public string? Endpoint { get; set; }

    [Protect]
    public string? ApiKey { get; set; }

    public string? DeploymentOrModel { get; set; }

    public int IntervalInSeconds { get; set; } = DefaultIntervalInSeconds;

    /// <summary>
    /// When the diagnostics were last cleared by hand (round-trip format); older log entries are not
    /// reported again.
    /// </summary>
    public string ClearTime { get; set; } = string.Empty;

    public int GetIntervalInSeconds() => IntervalInSeconds > 0 ? IntervalInSeconds : DefaultIntervalInSeconds;
}

[SettingsSection(key: "Serilog", Order = 5)]
public class SerilogSettingsModel
{
    public LogLevel? LogLevel { get; set; }
}

/// <summary>
/// The Serilog configuration (Serilog.Settings.Configuration layout) under Serilog:LogLevel.
/// </summary>
public class LogLevel
{
    public MinimumLevel? MinimumLevel { get; set; }

    public List<WriteTo>? WriteTo { get; set; }

    public List<string>? Enrich { get; set; }
}

public class MinimumLevel
{
    public string Default { get; set; } = "Error";

    public Dictionary<string, string> Override { get; set; } = [];
}

public class WriteTo
{
    public string Name { get; set; } = string.Empty;

    public Dictionary<string, string>? Args { get; set; }
}

/// <summary>
/// Options of the monitor pipelines; none are used by this agent yet.
/// </summary>
public class MonitorPipelinesConfiguration
{
}

[SettingsSection(key: "Relay", Order = 12)]
public class RelaySettings
{
}

[SettingsSection(key: "AllowedHosts", Order = 13, RootObject = true)]
public class AllowedHostsSettingsModel
{
    public string AllowedHosts { get; set; } = "*";
}

/// <summary>
/// The whole settings document. Sections without a typed property here are kept as they are.
/// </summary>
public class SettingsRoot
{
    public string? Version { get; set; }

    public SerilogSettingsModel? Serilog { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> Sections { get; set; } = [];
}

public static class SettingsJsonSerializerOptions
{
    public static JsonSerializerOptions JsonSerializerOptions { get; } = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };
}

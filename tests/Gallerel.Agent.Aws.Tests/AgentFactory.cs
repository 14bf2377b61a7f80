using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc.Testing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gallerel.Agent.Aws.Tests;

/// <summary>
/// Starts the agent in-process. Its content root is the test output folder, as the agent's is its
/// own output folder: each start writes a fresh Settings.json there from the shipped one, changed by
/// the test, and removes what an earlier start left.
/// </summary>
public sealed class AgentFactory : WebApplicationFactory<Program>
{
    public static string ContentRoot => AppContext.BaseDirectory;

    public static string SettingsPath => Path.Combine(ContentRoot, "Settings.json");

    public AgentFactory(Action<JsonObject>? changeSettings = null)
    {
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(ContentRoot, "Settings.shipped.json")))!.AsObject();
        changeSettings?.Invoke(settings);
        File.WriteAllText(SettingsPath, settings.ToJsonString());
        foreach (var left in new[] { "README.txt", "DiagnosticsFiles", "Certificates" }.Select(name => Path.Combine(ContentRoot, name)))
        {
            if (File.Exists(left))
                File.Delete(left);
            else if (Directory.Exists(left))
                Directory.Delete(left, true);
        }
    }

    public static JsonObject ReadSettings() => JsonNode.Parse(File.ReadAllText(SettingsPath))!.AsObject();
}

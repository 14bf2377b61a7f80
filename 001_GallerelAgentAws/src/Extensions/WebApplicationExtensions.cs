/*
 * Writes a plain-text README into the host's content root at startup. The README describes this
 * agent and the API connection a web client can use to register it. The public extension reads the
 * environment and version options and the hosting environment from the service provider. It builds
 * a SourceInformationModel through GenerateModel, renders it with GenerateTextFileContent and
 * writes the result. GenerateModel adds one connection per dictionary entry, and the renderer
 * prints one numbered block per connection, ending with that connection's JSON form.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.Aws.Extensions;

/// <summary>
/// Provides extension methods for <see cref="WebApplication"/>.
/// </summary>
public static class WebApplicationExtensions
{
    /// <summary>
    /// Creates a Readme file when hosting in a windows service.
    /// </summary>
    /// <param name="host">The host.</param>
    /// <param name="pathBase">The path base.</param>
    public static async Task CreateReadMeFileWhenHostingInAWindowsServiceAsync(this IHost host, string pathBase)
    {
        // With a null path base the method returns without writing anything.
        if (pathBase == null)
        {
            return;
        }

        // GetRequiredService throws if these options or the web host environment are not
        // registered, so the host must be fully configured before this call.
        var environmentSettings = host.Services.GetRequiredService<IOptions<EnvironmentSettingsModel>>().Value;
        var versionInfo = host.Services.GetRequiredService<IOptions<VersionSettingsModel>>().Value;

        var hostEnvironment = host.Services.GetRequiredService<IWebHostEnvironment>();
        // The content root is both the folder reported in the README and the directory the file is
        // written into.
        var path = hostEnvironment.ContentRootPath;

        var model = GenerateModel("Gallerel.Agent.Aws", versionInfo.Version, environmentSettings.Environment, false, path, new()
        {
            { "http://localhost:8000" + pathBase, "00000000-0000-0000-0000-000000000000"}
        });

        var content = GenerateTextFileContent(model);

        // Any existing README.txt is overwritten on every start.
        await File.WriteAllTextAsync(Path.Combine(path, "README.txt"), content);
    }

    private static SourceInformationModel GenerateModel(string agentType, string version, string environment, bool debugFlag, string path, Dictionary<string, string> connections)
    {
        var model = new SourceInformationModel
        {
            AgentType = agentType,
            MachineName = Environment.MachineName,
            LastStarted = DateTime.Now.ToString(CultureInfo.InvariantCulture),
            Folder = path ?? string.Empty,
            Environment = environment,
            DebugFlag = debugFlag,
            Version = version
        };

        // Each dictionary entry becomes one connection, and all of them share the same display
        // name and a fixed polling interval of 60.
        foreach (var connection in connections)
        {
            model.Connections.Add(new SourceInformationConnection
            {
                Name = agentType + " on " + Environment.MachineName,
                PollingInterval = 60,
                Uri = connection.Key,
                XApiKey = connection.Value
            });
        }

        return model;
    }

    private static string GenerateTextFileContent(SourceInformationModel sim)
    {
        var builder = new StringBuilder();
        builder.AppendLine("# This file is auto generated on startup");
        // Header lines use a 20-column label field and wrap values in single quotes; the
        // connection lines below use 21 columns and no quotes.
        builder.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
        builder.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
        builder.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
        builder.AppendLine(PadString("Folder", sim.Folder, 20, "'"));
        builder.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
        builder.AppendLine(PadString("Version", sim.Version ?? string.Empty, 20, "'"));

        var connectionNumber = 1;
        foreach (var connection in sim.Connections)
        {
            builder.AppendLine();
            // Post-increment numbers the blocks from #1.
            builder.AppendLine($"-- API Connection: #{connectionNumber++} --");
            builder.AppendLine(PadString("Service URI", connection.Uri, 21, ""));
            builder.AppendLine(PadString("Authentication Key", connection.XApiKey, 21, ""));
            // Serializes the whole connection with default System.Text.Json options, so property
            // names keep their C# casing and the key appears again inside the JSON.
            builder.AppendLine(PadString("Quick Add", JsonSerializer.Serialize(connection), 21, ""));
        }

        builder.AppendLine();
        // This block uses explicit \r\n line endings, while the AppendLine calls above use
        // Environment.NewLine.
        builder.Append("\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n# In order to use this agent from Gallerel Web Client you must create a Monitor Agent Configuration that points to one of the API Connections listed above:\r\n1. Add/Modify a Monitoring Agent Configuration: https://documentation.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent\r\n    1.1 Use the Quick Add information to get you started with ease\r\n2.  Enter a polling interval for this source. A short poll interval might affect performance, tune this setting according to your needs and resources.\r\n3.  Save\r\n4. Use Remote Configuration to configure the Agent: https://documentation.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/2.%20Monitor%20Agents/Features/How%20do%20I%20configure%20a%20Monitor%20Agent\r\n5. Create Monitor Views for your business/stakeholders: https://documentation.vendor.example/Documentation/WebClient?doc=/5.%20Administration/2.%20Monitor/1.%20Monitor%20Views/Features/Add%20or%20manage%20Monitor%20View\r\n6. Stay secure and efficient, make sure to update the Agent from time to time\r\n\r\n\r\nSend feedback and bug reports to:\r\nsupport@vendor.example");

        return builder.ToString();
    }

    /// <summary>
    /// Produces the title, a colon and a space, then spaceLength minus the title's length spaces,
    /// then the value between two copies of quote. For example, "Folder" with 20 and "'" gives
    /// "Folder: " plus 14 spaces plus 'x'. A title longer than spaceLength makes the count
    /// negative, and the string constructor throws.
    /// </summary>
    private static string PadString(string title, string value, int spaceLength, string quote = "")
    {
        return string.Format("{0}: {1}{2}{3}{2}", title, new string(' ', spaceLength - title.Length), quote, value);
    }

    /// <summary>
    /// Holds the agent details that are rendered into the README; Connections starts empty and
    /// GenerateModel fills it.
    /// </summary>
    private class SourceInformationModel
    {
        public bool DebugFlag { get; set; }

        public string? Version { get; set; }

        public string AgentType { get; set; } = string.Empty;

        public string MachineName { get; set; } = string.Empty;

        public string LastStarted { get; set; } = string.Empty;

        public string Folder { get; set; } = string.Empty;

        public string Environment { get; set; } = string.Empty;

        public List<SourceInformationConnection> Connections { get; set; } = new();
    }

    /// <summary>
    /// One API connection entry; its serialized JSON is printed as the Quick Add text.
    /// </summary>
    private class SourceInformationConnection
    {
        public int? PollingInterval { get; set; }

        public string GenerateQuickAdd() => JsonSerializer.Serialize(this);

        public string Name { get; set; } = string.Empty;

        public string Uri { get; set; } = string.Empty;

        public string XApiKey { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;
    }
}

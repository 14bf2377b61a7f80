/*
 * Checks how the agent treats its settings file. On first start the shipped document is upgraded,
 * and a second start leaves it byte for byte as is. A save writes the secret key protected while
 * the running options keep the plain key. With a web API certificate store, the protecting
 * certificate lives there instead of in a local folder. ReplaceContentWith lets a test start an
 * agent from a prepared document.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Gallerel.Agent.Aws.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.Aws.Tests;

[Collection("aws")]
public class SettingsTests
{
    [Fact]
    public void FirstStart_UpgradesTheShippedDocumentOnceAndLogsToTheDiagnosticFile()
    {
        string firstText;
        using (var agent = new AgentFactory())
        {
            using var client = agent.CreateClient();
            // Read while the first agent is running, so it holds the document as that start wrote
            // it.
            firstText = File.ReadAllText(AgentFactory.SettingsPath);
        }

        var settings = AgentFactory.ReadSettings();
        var logPath = Path.Combine(AgentFactory.ContentRoot, "DiagnosticsFiles", "diagnostic.log.json");
        Assert.Equal("9.0.0", settings["Version"]!.GetValue<string>());
        Assert.Equal(logPath, settings["Serilog"]!["LogLevel"]!["WriteTo"]![0]!["Args"]!["path"]!.GetValue<string>());
        var log = File.ReadAllText(logPath);
        Assert.Contains("\"Level\":\"Information\",\"MessageTemplate\":\"Outbound proxy", log);
        Assert.Contains("\"ThreadId\":", log);

        using (var again = new AgentFactory(s => s.ReplaceContentWith(settings.DeepClone())))
        {
            using var client = again.CreateClient();
        }

        // Parsing and re-serializing the first text gives its compact form; the file left by the
        // second start must match it character for character.
        Assert.Equal(JsonNode.Parse(firstText)!.ToJsonString(), File.ReadAllText(AgentFactory.SettingsPath));
    }

    [Fact]
    public async Task Save_StoresTheSecretProtectedWhileTheAgentKeepsUsingThePlainKey()
    {
        using var agent = Agent.WithAccount();
        using var client = agent.CreateClient();
        var monitor = agent.Services.GetRequiredService<IOptionsMonitor<AgentSettingsModel>>();
        Assert.Equal("test", monitor.CurrentValue.Monitoring.Accounts[0].SecretAccessKey);

        // After this threshold save, the file must hold the protected secret, while the options
        // monitor still yields the plain key and the new threshold of 50.
        var (status, _) = await Agent.PostAsync(client, "savethresholds", "SQS Queue", "orders", new { thresholds = new { MessageCountWarning = "50" }, description = "busy", reset = "false" });

        Assert.Equal(HttpStatusCode.OK, status);
        var stored = Agent.Account(AgentFactory.ReadSettings())["SecretAccessKey"]!.GetValue<string>();
        Assert.StartsWith("AES256-RSA-OAEP:", stored);
        Assert.Equal("test", monitor.CurrentValue.Monitoring.Accounts[0].SecretAccessKey);
        Assert.Equal(50, monitor.CurrentValue.Monitoring.Accounts[0].Sqs!.SpecificQueues.Single().MessageCountWarning);

        await Agent.PostAsync(client, "savethresholds", "SQS Queue", "orders", new { thresholds = new { MessageCountWarning = "60" }, reset = "false" });
        var storedAgain = Agent.Account(AgentFactory.ReadSettings())["SecretAccessKey"]!.GetValue<string>();
        // A second save must not protect the already protected value again. The length stays the
        // same, and splitting on the prefix gives one part: "AES256-RSA-OAEP:x" yields ["x"],
        // while a value wrapped twice would yield two parts.
        Assert.Equal(stored.Length, storedAgain.Length);
        Assert.Single(storedAgain.Split("AES256-RSA-OAEP:", StringSplitOptions.RemoveEmptyEntries));
        Assert.Equal("test", monitor.CurrentValue.Monitoring.Accounts[0].SecretAccessKey);
        var view = await Agent.ViewAsync(client, "Details", "SQS Queue", "orders");
        // The Details view has no error, which shows the running agent still calls AWS with a
        // working key after both saves.
        Assert.False(view.GetProperty("HasError").GetBoolean());
    }

    [Fact]
    public async Task ApiCertificateStore_KeepsTheCertificateInTheWebApiAndReadsTheSecretBackThroughIt()
    {
        using var webApi = new WebApiStandIn();
        JsonObject saved;
        using (var agent = Agent.WithAccount(change: settings => settings["SecretManagement"] = new JsonObject
        {
            ["DefaultCertificateStoreId"] = "ApiCertificateStore",
            ["CertificateProvider"] = new JsonObject { ["ApiCertificateStore"] = new JsonObject { ["Url"] = webApi.Endpoint } }
        }))
        {
            using var client = agent.CreateClient();
            // Posts the stored settings unchanged, so the only effect checked is how the secret
            // gets stored through the configured certificate store.
            var answer = await client.PostAsJsonAsync("RemoteConfiguration", AgentFactory.ReadSettings());

            Assert.True(answer.StatusCode == HttpStatusCode.OK, await answer.Content.ReadAsStringAsync());
            Assert.Equal("test", agent.Services.GetRequiredService<IOptionsMonitor<AgentSettingsModel>>().CurrentValue.Monitoring.Accounts[0].SecretAccessKey);
        }

        saved = AgentFactory.ReadSettings();
        var stored = Agent.Account(saved)["SecretAccessKey"]!.GetValue<string>();
        Assert.StartsWith("AES256-RSA-OAEP:", stored);
        using var http = new HttpClient();
        var held = await http.GetFromJsonAsync<List<string>>($"{webApi.Endpoint}/certificates?subject={Uri.EscapeDataString("CN=Gallerel.Agent.Aws")}");
        // The stored value's second colon-separated part must equal the thumbprint of the single
        // certificate the web API holds for the agent's subject.
        Assert.Equal(stored.Split(':')[1], System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(Assert.Single(held!)), null).Thumbprint);
        Assert.False(Directory.Exists(Path.Combine(AgentFactory.ContentRoot, "Certificates")));

        // A fresh agent started on the saved file must still resolve the plain key, even though no
        // local Certificates folder exists.
        using var again = new AgentFactory(s => s.ReplaceContentWith(saved));
        using var againClient = again.CreateClient();
        Assert.Equal("test", again.Services.GetRequiredService<IOptionsMonitor<AgentSettingsModel>>().CurrentValue.Monitoring.Accounts[0].SecretAccessKey);
    }
}

internal static class JsonObjectExtensions
{
    /// <summary>
    /// Clears the target, then moves each top-level property of source into it. A JsonNode can have
    /// only one parent, so each value is removed from source before being attached to target. The
    /// ToList snapshot keeps that removal from disturbing the loop, and source ends up empty.
    /// </summary>
    public static void ReplaceContentWith(this System.Text.Json.Nodes.JsonObject target, System.Text.Json.Nodes.JsonNode source)
    {
        target.Clear();
        foreach (var property in source.AsObject().ToList())
        {
            source.AsObject().Remove(property.Key);
            target[property.Key] = property.Value;
        }
    }
}

/*
 * Exercises the RemoteConfiguration endpoint. GET returns the form schema together with the stored
 * settings. POST validates a whole settings document, either refusing it with a coded error or
 * saving it with the secret protected. The POST test builds three copies of the settings file that
 * differ only in one added account, and a heartbeat wait confirms that the saved account gets
 * monitored.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Gallerel.Agent.Aws.Tests;

[Collection("aws")]
public class RemoteConfigurationTests
{
    /// <summary>
    /// Builds an account with a single enabled region. The region name is passed through as given,
    /// so a test can add a malformed one.
    /// </summary>
    private static JsonObject NewAccount(string name, string region) => new()
    {
        ["Enabled"] = true,
        ["DisplayName"] = name,
        ["AccessKeyId"] = "test",
        ["SecretAccessKey"] = "second-secret",
        ["Regions"] = new JsonArray(new JsonObject { ["Enabled"] = true, ["Name"] = region })
    };

    [Fact]
    public async Task Get_GivesTheFormSchemaAndTheStoredSettings()
    {
        using var agent = new AgentFactory();
        using var client = agent.CreateClient();

        var body = JsonNode.Parse(await client.GetStringAsync("RemoteConfiguration"))!;

        // Walks the nested form layout: the first schema entry holds three tabs, and the
        // monitoring tab's accounts editor holds one tab for the account, one for its regions, and
        // one per AWS service.
        var tabs = body["Schema"]!["schema"]![0]!["containers"]!.AsArray();
        Assert.Equal(["tabMonitoring", "tabSettings", "tabAIDiagnostics"], tabs.Select(t => t!["id"]!.GetValue<string>()));
        var accounts = tabs[0]!["schema"]![0]!;
        Assert.Equal("Settings.Monitoring.Accounts", accounts["property"]!.GetValue<string>());
        var serviceTabs = accounts["schema"]![0]!["containers"]![0]!["schema"]![0]!["containers"]!.AsArray().Select(t => t!["id"]!.GetValue<string>());
        Assert.Equal(["tabAccount", "tabRegions", "tabSqs", "tabSns", "tabEventBridge", "tabLambda", "tabCloudWatchAlarms"], serviceTabs);
        Assert.Equal("Ollama", body["Schema"]!["values"]!["AiProviders"]!["Ollama"]!.GetValue<string>());
        Assert.Equal("9.0.0", body["Settings"]!["Version"]!.GetValue<string>());
    }

    [Fact]
    public async Task Post_RefusesWhatTheValidatorFindsAndSavesTheRest()
    {
        using var agent = Agent.WithAccount(intervalInSeconds: 1);
        using var client = agent.CreateClient();
        var settings = AgentFactory.ReadSettings();

        var duplicate = settings.DeepClone().AsObject();
        // " prod " differs from the existing "Prod" only in surrounding spaces and case, yet it is
        // refused as a duplicate.
        duplicate["Settings"]!["Monitoring"]!["Accounts"]!.AsArray().Add(NewAccount(" prod ", "eu-west-1"));
        var badRegion = settings.DeepClone().AsObject();
        // The upper-case region name is refused with a region code, while the same region in lower
        // case, added below, is accepted.
        badRegion["Settings"]!["Monitoring"]!["Accounts"]!.AsArray().Add(NewAccount("Second", "EU-NORTH-1"));
        var valid = settings.DeepClone().AsObject();
        valid["Settings"]!["Monitoring"]!["Accounts"]!.AsArray().Add(NewAccount("Second", "eu-north-1"));

        var duplicateAnswer = await client.PostAsJsonAsync("RemoteConfiguration", duplicate);
        var badRegionAnswer = await client.PostAsJsonAsync("RemoteConfiguration", badRegion);
        var validAnswer = await client.PostAsJsonAsync("RemoteConfiguration", valid);

        Assert.Equal(HttpStatusCode.BadRequest, duplicateAnswer.StatusCode);
        Assert.Contains("\"Code\":\"ACC-DUPLICATE-001\"", await duplicateAnswer.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.BadRequest, badRegionAnswer.StatusCode);
        Assert.Contains("\"Code\":\"ACC-REGION-002\"", await badRegionAnswer.Content.ReadAsStringAsync());
        Assert.True(validAnswer.StatusCode == HttpStatusCode.OK, await validAnswer.Content.ReadAsStringAsync());
        // The two refused posts left the file unchanged, so the second account read back here
        // comes from the valid post.
        var stored = AgentFactory.ReadSettings()["Settings"]!["Monitoring"]!["Accounts"]![1]!;
        Assert.StartsWith("AES256-RSA-OAEP:", stored["SecretAccessKey"]!.GetValue<string>());
        // The one-second interval lets the new account's global entry appear as Normal within the
        // wait.
        await Agent.WaitForHeartbeatAsync(client, r => Agent.Find(r, "Second", "Second/global")?.GetProperty("StatusCode").GetString() == "Normal");
    }
}

/*
 * These tests run the agent in process with AI diagnostics aimed at the LlmStandIn fixture's
 * endpoint. An error is logged through the agent's own logger, and the "AI Diagnostics" resource
 * of "Nod-AI-nite" must then turn to Error with its details filled in and stay that way over later
 * intervals. After the clear action it must return to Healthy and Normal and save a ClearTime in
 * Settings.json. With an empty endpoint it must report itself as not configured, and once disabled
 * it must leave the heartbeat. Settings change while the agent runs by rewriting the Settings.json
 * that AgentFactory wrote when it started.
 */
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.Aws.Tests;

public class AiDiagnosticsTests : IClassFixture<LlmStandIn>
{
    private readonly LlmStandIn _llm;

    public AiDiagnosticsTests(LlmStandIn llm) => _llm = llm;

    private static async Task<JsonElement> DetailsAsync(HttpClient client)
        => await Agent.ViewAsync(client, "Details", "AI Diagnostics", "Nod-AI-nite", "AI Diagnostics");

    /// <summary>
    /// Polls up to 100 times with 200 ms pauses, about 20 seconds, then reads once more so that a
    /// timeout fails with the last details as the assertion message.
    /// </summary>
    private static async Task<JsonElement> WaitForDetailsAsync(HttpClient client, Func<JsonElement, bool> condition)
    {
        for (var attempt = 0; attempt < 100 && !condition(await DetailsAsync(client)); attempt++)
            await Task.Delay(200);
        var details = await DetailsAsync(client);
        Assert.True(condition(details), details.ToString());
        return details;
    }

    /// <summary>
    /// Starts from the current Settings.json rather than the shipped file, so earlier changes such
    /// as the saved ClearTime are kept, and only the AiDiagnostics section is altered; that section
    /// must exist.
    /// </summary>
    private static void ChangeAiSettings(Action<JsonNode> change)
    {
        var settings = AgentFactory.ReadSettings();
        change(settings["AiDiagnostics"]!);
        File.WriteAllText(AgentFactory.SettingsPath, settings.ToJsonString());
    }

    [Fact]
    public async Task LoggedError_IsAnalysedShownClearedAndDroppedWhenOff()
    {
        // An interval of one second lets the later 2.5-second waits span at least two analysis
        // runs.
        using var agent = new AgentFactory(settings => settings["AiDiagnostics"] = new JsonObject
        {
            ["Enabled"] = true,
            ["Provider"] = "Ollama",
            ["Endpoint"] = _llm.Endpoint + "/",
            ["DeploymentOrModel"] = "llama3.2",
            ["IntervalInSeconds"] = 1
        });
        using var client = agent.CreateClient();
        // The logger comes from the agent's own services, so the error passes through the agent's
        // logging, where AI diagnostics has to catch it.
        agent.Services.GetRequiredService<ILogger<AiDiagnosticsTests>>().LogError("Queue {Queue} could not be read: access denied", "orders");

        var resources = await Agent.WaitForHeartbeatAsync(client, r => Agent.Find(r, "Nod-AI-nite", "AI Diagnostics")?.GetProperty("StatusCode").GetString() == "Error");
        Assert.Equal(100, Agent.Find(resources, "Nod-AI-nite", "AI Diagnostics")!.Value.GetProperty("CategoryId").GetInt32());
        var details = await DetailsAsync(client);
        Assert.Contains("could not be read: access denied", details.GetProperty("WhatWentWrong").GetString());
        Assert.StartsWith("1 error(s)", details.GetProperty("WhyItMatters").GetString());
        Assert.NotEmpty(details.GetProperty("NextSteps").GetString()!);
        Assert.True(details.GetProperty("IsConfigured").GetBoolean());

        // The wait spans two or more intervals, to show that later runs keep the error rather than
        // dropping it.
        await Task.Delay(2500);
        Assert.Equal("Error", Agent.Find(await Agent.WaitForHeartbeatAsync(client, _ => true), "Nod-AI-nite", "AI Diagnostics")!.Value.GetProperty("StatusCode").GetString());
        Assert.Equal("Error", (await DetailsAsync(client)).GetProperty("StatusText").GetString());

        var cleared = await client.PostAsync("Actions/clearaidiagnostics", null);
        Assert.Equal(HttpStatusCode.OK, cleared.StatusCode);
        Assert.Equal("Healthy", (await DetailsAsync(client)).GetProperty("StatusText").GetString());
        await Agent.WaitForHeartbeatAsync(client, r => Agent.Find(r, "Nod-AI-nite", "AI Diagnostics")?.GetProperty("StatusCode").GetString() == "Normal");
        // Clearing must be saved to Settings.json as a parseable ClearTime.
        Assert.True(DateTimeOffset.TryParse(AgentFactory.ReadSettings()["AiDiagnostics"]!["ClearTime"]!.GetValue<string>(), out _));
        // After clearing, later runs must not report the same logged error again.
        await Task.Delay(2500);
        Assert.Equal("Healthy", (await DetailsAsync(client)).GetProperty("StatusText").GetString());

        // An empty endpoint makes the section incomplete: IsConfigured turns false, yet the status
        // stays Healthy rather than turning to Error.
        ChangeAiSettings(ai => ai["Endpoint"] = "");
        var incomplete = await WaitForDetailsAsync(client, d => !d.GetProperty("IsConfigured").GetBoolean());
        Assert.Equal("Healthy", incomplete.GetProperty("StatusText").GetString());

        // Turning it off removes the resource from the heartbeat entirely.
        ChangeAiSettings(ai => ai["Enabled"] = false);
        await Agent.WaitForHeartbeatAsync(client, r => Agent.Find(r, "Nod-AI-nite", "AI Diagnostics") == null);
    }
}

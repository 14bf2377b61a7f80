/*
 * Runs the agent against the shared AwsStandIn and reads its heartbeat to check the status each
 * monitored resource gets. Settings change either before start, through Agent.WithAccount, or
 * while the agent runs, by rewriting the settings file. Each test polls the heartbeat until the
 * expected resources appear or disappear, so the asserts only run once a monitoring cycle has
 * produced them.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Model;

namespace Gallerel.Agent.Aws.Tests;

[Collection("aws")]
public class MonitoringTests(AwsStandIn aws)
{
    /// <summary>
    /// Returns null when no resource of that name exists in that application; the polling
    /// conditions use this to test both presence and absence.
    /// </summary>
    private static string? Status(JsonElement resources, string name, string application = Agent.Application)
        => Agent.Find(resources, name, application)?.GetProperty("StatusCode").GetString();

    /// <summary>
    /// Builds an SQS client aimed straight at aws.Endpoint, so a test can create or delete queues
    /// without going through the agent. The region is only used to sign requests.
    /// </summary>
    private AmazonSQSClient Sqs() => new(new BasicAWSCredentials("test", "test"), new AmazonSQSConfig { ServiceURL = aws.Endpoint, AuthenticationRegion = "eu-west-1" });

    [Fact]
    public async Task Heartbeat_ShowsEachPipelinesResourcesWithTheirStatus()
    {
        // The account's message-count warning threshold of 3 is what puts the orders queue into
        // Warning below.
        using var agent = Agent.WithAccount(change: settings => Agent.Account(settings)["Sqs"]!["MessageCountWarning"] = 3);
        using var client = agent.CreateClient();

        // The condition names every resource asserted below, including the global account entry
        // and the eu-north-1 one. Without this, the asserts could run against a cycle that has
        // reported only part of the resources.
        var resources = await Agent.WaitForHeartbeatAsync(client, r => new[] { "orders", "orders-dlq", "alerts", "events", "nightly", "worker", "high-errors" }.All(name => Status(r, name) != null)
            && Status(r, "Prod", "Prod/global") != null && Status(r, "north-only", "Prod/eu-north-1") != null);

        Assert.Equal("Normal", Status(resources, "Prod", "Prod/global"));
        Assert.Equal("Warning", Status(resources, "orders"));
        Assert.Contains("message", Agent.Find(resources, "orders")!.Value.GetProperty("LogText").GetString());
        Assert.Equal("Error", Status(resources, "orders-dlq"));
        Assert.Equal("Warning", Status(resources, "alerts"));
        Assert.Equal("The topic has no subscriptions", Agent.Find(resources, "alerts")!.Value.GetProperty("LogText").GetString());
        Assert.Equal("Normal", Status(resources, "events"));
        Assert.Equal("Error", Status(resources, "nightly"));
        Assert.Equal("Error", Status(resources, "worker"));
        Assert.Contains("7 error(s)", Agent.Find(resources, "worker")!.Value.GetProperty("LogText").GetString());
        Assert.Equal("Error", Status(resources, "high-errors"));
        Assert.Equal("Normal", Status(resources, "north-only", "Prod/eu-north-1"));
        Assert.Equal(3, Agent.Find(resources, "orders-dlq")!.Value.GetProperty("CategoryId").GetInt32());
    }

    [Fact]
    public async Task Heartbeat_DropsADeletedQueueAfterThreeCycles()
    {
        using var sqs = Sqs();
        var queueUrl = (await sqs.CreateQueueAsync("short-lived")).QueueUrl;
        using var agent = Agent.WithAccount(intervalInSeconds: 1);
        using var client = agent.CreateClient();
        await Agent.WaitForHeartbeatAsync(client, r => Status(r, "short-lived") != null);

        await sqs.DeleteQueueAsync(queueUrl);

        // With a one-second interval the agent keeps cycling, so the deleted queue's absence can
        // show up within the 30-second wait.
        await Agent.WaitForHeartbeatAsync(client, r => Status(r, "short-lived") == null);
    }

    [Fact]
    public async Task Heartbeat_DropsAQueueThatAnExcludeFilterAddedToTheRunningAgentMatches()
    {
        using var agent = Agent.WithAccount(intervalInSeconds: 1);
        using var client = agent.CreateClient();
        await Agent.WaitForHeartbeatAsync(client, r => Status(r, "orders.fifo") != null);

        var settings = AgentFactory.ReadSettings();
        Agent.Account(settings)["Sqs"]!["ExcludeFilters"] = new JsonArray(new JsonObject { ["Filter"] = "orders.fifo" });
        File.WriteAllText(AgentFactory.SettingsPath, settings.ToJsonString());

        // Also requiring orders makes sure the matching heartbeat still monitors the other queues,
        // rather than being an empty result.
        await Agent.WaitForHeartbeatAsync(client, r => Status(r, "orders.fifo") == null && Status(r, "orders") != null);
    }
}

/*
 * These tests start an agent with the "Prod" account through Agent.WithAccount and read Details
 * views for each resource category: the account, an SQS queue and its dead-letter queue, an SNS
 * topic, an EventBridge rule, a Lambda function and a CloudWatch alarm. They also check a lookup
 * in the account's second region, an account whose Regions list is empty, and the server error for
 * an account that is not in configuration. Test parallelization is turned off for the assembly, so
 * each agent and its Settings.json are used by only one test at a time.
 */
using System.Net;
using System.Text.Json.Nodes;

namespace Gallerel.Agent.Aws.Tests;

[Collection("aws")]
public class AwsAccessTests
{
    [Fact]
    public async Task Details_ReadEachCategoryFromTheStandIn()
    {
        using var agent = Agent.WithAccount();
        using var client = agent.CreateClient();

        var account = await Agent.ViewAsync(client, "Details", "AWS Account", "Prod", "Prod/global");
        // The regions must come back in the order eu-west-1 then eu-north-1, and each must be
        // marked Reachable.
        Assert.Equal(["eu-west-1", "eu-north-1"], account.GetProperty("Regions").EnumerateArray().Select(r => r.GetProperty("Region").GetString()));
        Assert.All(account.GetProperty("Regions").EnumerateArray(), r => Assert.True(r.GetProperty("Reachable").GetBoolean()));

        var queue = await Agent.ViewAsync(client, "Details", "SQS Queue", "orders");
        Assert.Equal("orders-dlq", Agent.Property(queue, "Dead-letter queue"));

        var deadLetterQueue = await Agent.ViewAsync(client, "Details", "SQS Dead-Letter Queue", "orders-dlq");
        // This is the reverse of the queue's link: the dead-letter queue lists "orders" as its
        // first source queue.
        Assert.Equal("orders", deadLetterQueue.GetProperty("SourceQueues")[0].GetProperty("Name").GetString());

        var topic = await Agent.ViewAsync(client, "Details", "SNS Topic", "events");
        Assert.Equal("sqs", topic.GetProperty("Subscriptions")[0].GetProperty("Protocol").GetString());

        var rule = await Agent.ViewAsync(client, "Details", "EventBridge Rule", "orders-rule");
        Assert.Equal("sink", rule.GetProperty("Targets")[0].GetProperty("Id").GetString());

        var function = await Agent.ViewAsync(client, "Details", "Lambda Function", "worker");
        Assert.Equal("30", Agent.Property(function, "Timeout (seconds)"));

        var alarm = await Agent.ViewAsync(client, "Details", "CloudWatch Alarm", "high-errors");
        Assert.Equal("ALARM", Agent.Property(alarm, "State"));

        // Each view must load without error; its ErrorMessage serves as the failure text, so a
        // failing category shows its reason.
        foreach (var view in new[] { account, queue, deadLetterQueue, topic, rule, function, alarm })
            Assert.False(view.GetProperty("HasError").GetBoolean(), view.GetProperty("ErrorMessage").GetString());
    }

    [Fact]
    public async Task Details_FindsAResourceOfTheSecondRegionByItsApplicationName()
    {
        using var agent = Agent.WithAccount();
        using var client = agent.CreateClient();

        // Only the call given the "Prod/eu-north-1" scope finds the queue, with an ARN that ends
        // in that region; the same call without a scope reports HasError.
        var north = await Agent.ViewAsync(client, "Details", "SQS Queue", "north-only", "Prod/eu-north-1");
        var west = await Agent.ViewAsync(client, "Details", "SQS Queue", "north-only");

        Assert.False(north.GetProperty("HasError").GetBoolean());
        Assert.EndsWith(":eu-north-1:123456789012:north-only", north.GetProperty("Arn").GetString());
        Assert.True(west.GetProperty("HasError").GetBoolean());
    }

    [Fact]
    public async Task Details_AccountWithoutRegionsGetsThemFromListRegions()
    {
        // With the configured Regions emptied, the account view must still list regions, including
        // eu-north-1, and its Regions text must begin with "All ".
        using var agent = Agent.WithAccount(change: settings => Agent.Account(settings)["Regions"] = new JsonArray());
        using var client = agent.CreateClient();

        var account = await Agent.ViewAsync(client, "Details", "AWS Account", "Prod", "Prod/global");

        Assert.StartsWith("All ", Agent.Property(account, "Regions"));
        Assert.Contains(account.GetProperty("Regions").EnumerateArray(), r => r.GetProperty("Region").GetString() == "eu-north-1");
    }

    [Fact]
    public async Task Details_UnknownAccountGivesTheControllersError()
    {
        using var agent = Agent.WithAccount();
        using var client = agent.CreateClient();

        // GetAsync returns the raw response, so the test can check the 500 status and the
        // controller's message for the unknown "Nope/eu-west-1" scope.
        var response = await Agent.GetAsync(client, "Details", "SQS Queue", "orders", "Nope/eu-west-1");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("'Nope/eu-west-1' is no longer in the Agent configuration", await response.Content.ReadAsStringAsync());
    }
}

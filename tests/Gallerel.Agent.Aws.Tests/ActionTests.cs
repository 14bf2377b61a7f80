using System.Net;
using System.Text.Json;
using Amazon.Runtime;
using Amazon.SQS;
using Amazon.SQS.Model;

namespace Gallerel.Agent.Aws.Tests;

[Collection("aws")]
public class ActionTests(AwsStandIn aws)
{
    private AmazonSQSClient Sqs() => new(new BasicAWSCredentials("test", "test"), new AmazonSQSConfig { ServiceURL = aws.Endpoint, AuthenticationRegion = "eu-west-1" });

    private static string Message(JsonElement body) => body.GetProperty("Collection").GetProperty("Error").GetProperty("Message").GetString()!;

    private static JsonElement Result(JsonElement body) => body.GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data");

    private static IEnumerable<JsonElement> Thresholds(JsonElement view) => view.GetProperty("Thresholds").EnumerateArray();

    [Fact]
    public async Task Thresholds_SaveResetAndRefuse()
    {
        using var agent = Agent.WithAccount();
        using var client = agent.CreateClient();
        Assert.Equal("1", Thresholds(await Agent.ViewAsync(client, "Edit", "Lambda Function", "worker")).First().GetProperty("Value").GetString());

        var (saved, _) = await Agent.PostAsync(client, "savethresholds", "Lambda Function", "worker", new { thresholds = new { ErrorsWarning = "4" }, description = "noisy", reset = "false" });
        var edit = await Agent.ViewAsync(client, "Edit", "Lambda Function", "worker");
        var (bad, badBody) = await Agent.PostAsync(client, "savethresholds", "SQS Dead-Letter Queue", "orders-dlq", new { thresholds = new { MessageCountWarning = "-1" } });
        var (refused, refusedBody) = await Agent.PostAsync(client, "savethresholds", "CloudWatch Alarm", "high-errors", new { thresholds = new { } });
        var (generated, _) = await Agent.PostAsync(client, "Save", "SNS Topic", "alerts", new { thresholds = new { FailedNotificationsWarning = "3" } });
        var (reset, _) = await Agent.PostAsync(client, "savethresholds", "Lambda Function", "worker", new { reset = "true" });

        Assert.Equal(HttpStatusCode.OK, saved);
        Assert.Equal("4", Thresholds(edit).First().GetProperty("Value").GetString());
        Assert.True(Thresholds(edit).First().GetProperty("IsSpecific").GetBoolean());
        Assert.Equal(HttpStatusCode.BadRequest, bad);
        Assert.Contains("MessageCountWarning", Message(badBody));
        Assert.Equal(HttpStatusCode.BadRequest, refused);
        Assert.Contains("does not support the SaveThresholds action", Message(refusedBody));
        Assert.Equal(HttpStatusCode.OK, generated);
        Assert.Equal(HttpStatusCode.OK, reset);
        var account = Agent.Account(AgentFactory.ReadSettings());
        Assert.Empty(account["Lambda"]!["SpecificFunctions"]!.AsArray());
        Assert.Equal(3, account["Sns"]!["SpecificTopics"]![0]!["FailedNotificationsWarning"]!.GetValue<int>());
        Assert.Equal("1", Thresholds(await Agent.ViewAsync(client, "Edit", "Lambda Function", "worker")).First().GetProperty("Value").GetString());
    }

    [Fact]
    public async Task Queue_SendPeekDeleteAndPurge()
    {
        using var sqs = Sqs();
        await sqs.CreateQueueAsync("act-queue");
        await sqs.CreateQueueAsync(new CreateQueueRequest("act-queue.fifo") { Attributes = new() { ["FifoQueue"] = "true", ["ContentBasedDeduplication"] = "true" } });
        using var agent = Agent.WithAccount();
        using var client = agent.CreateClient();

        var post = await Agent.ViewAsync(client, "Post", "SQS Queue", "act-queue.fifo");
        var (sent, sentBody) = await Agent.PostAsync(client, "sendmessage", "SQS Queue", "act-queue", new { body = "hello", attributes = "kind=test", delaySeconds = "0" });
        await Agent.PostAsync(client, "sendmessage", "SQS Queue", "act-queue", new { body = "second" });
        var (fifo, _) = await Agent.PostAsync(client, "sendmessage", "SQS Queue", "act-queue.fifo", new { body = "in order", messageGroupId = "g1" });
        var (noGroup, noGroupBody) = await Agent.PostAsync(client, "sendmessage", "SQS Queue", "act-queue.fifo", new { body = "no group" });
        var (empty, emptyBody) = await Agent.PostAsync(client, "sendmessage", "SQS Queue", "act-queue", new { body = "" });
        var (wrongCategory, wrongBody) = await Agent.PostAsync(client, "sendmessage", "SNS Topic", "alerts", new { body = "x" });

        Assert.Equal(HttpStatusCode.OK, sent);
        Assert.True(Result(sentBody).GetProperty("Success").GetBoolean());
        Assert.Equal(HttpStatusCode.OK, fifo);
        Assert.Equal(HttpStatusCode.BadRequest, noGroup);
        Assert.Contains("message group id is required", Message(noGroupBody));
        Assert.Equal(HttpStatusCode.BadRequest, empty);
        Assert.NotEmpty(Message(emptyBody));
        Assert.Equal(HttpStatusCode.BadRequest, wrongCategory);
        Assert.Contains("does not support the SendMessage action", Message(wrongBody));
        Assert.NotEqual(0, post.GetProperty("MaxMessageSizeBytes").GetInt32());

        var messages = await Agent.ViewAsync(client, "Messages", "SQS Queue", "act-queue");
        Assert.Equal(["hello", "second"], messages.GetProperty("Messages").EnumerateArray().Select(m => m.GetProperty("Body").GetString()).Order());
        var helloId = messages.GetProperty("Messages").EnumerateArray().First(m => m.GetProperty("Body").GetString() == "hello").GetProperty("MessageId").GetString();
        var window = await Agent.ViewAsync(client, "Messages", "SQS Queue", "act-queue", extra: "&From=2000-01-01%2000:00&To=2000-01-02%2000:00");
        Assert.Empty(window.GetProperty("Messages").EnumerateArray());

        await Task.Delay(5500);
        var (deleted, deletedBody) = await Agent.PostAsync(client, "deletemessages", "SQS Queue", "act-queue", new { messageIds = new[] { helloId } });
        Assert.Equal(HttpStatusCode.OK, deleted);
        Assert.Contains("1 message", Result(deletedBody).GetProperty("Message").GetString());

        var (purged, _) = await Agent.PostAsync(client, "purgequeue", "SQS Queue", "act-queue", new { });
        Assert.Equal(HttpStatusCode.OK, purged);
        var attributes = await sqs.GetQueueAttributesAsync((await sqs.GetQueueUrlAsync("act-queue")).QueueUrl, ["ApproximateNumberOfMessages"]);
        Assert.Equal(0, attributes.ApproximateNumberOfMessages);
    }

    [Fact]
    public async Task DeadLetterQueue_PagesMessagesAndRedrivesThem()
    {
        using var sqs = Sqs();
        var dlqUrl = (await sqs.CreateQueueAsync("act-dlq")).QueueUrl;
        var dlqArn = (await sqs.GetQueueAttributesAsync(dlqUrl, ["QueueArn"])).QueueARN;
        var sourceUrl = (await sqs.CreateQueueAsync(new CreateQueueRequest("act-source")
        {
            Attributes = new() { ["RedrivePolicy"] = JsonSerializer.Serialize(new { deadLetterTargetArn = dlqArn, maxReceiveCount = "2" }) }
        })).QueueUrl;
        for (var i = 0; i < 12; i++)
            await sqs.SendMessageAsync(dlqUrl, $"failed {i}");
        using var agent = Agent.WithAccount();
        using var client = agent.CreateClient();

        var page2 = await Agent.ViewAsync(client, "Messages", "SQS Dead-Letter Queue", "act-dlq", extra: "&Page=2");
        Assert.Equal(2, page2.GetProperty("Messages").GetArrayLength());
        await Task.Delay(5500);

        var offered = await Agent.ViewAsync(client, "startredrive", "SQS Dead-Letter Queue", "act-dlq");
        var (redrive, _) = await Agent.PostAsync(client, "startredrive", "SQS Dead-Letter Queue", "act-dlq", new { });
        var details = await Agent.ViewAsync(client, "Details", "SQS Dead-Letter Queue", "act-dlq");

        Assert.Equal("StartRedrive", offered.GetProperty("Operations")[0].GetProperty("Name").GetString());
        Assert.Equal(HttpStatusCode.OK, redrive);
        var task = details.GetProperty("RedriveTasks")[0];
        Assert.Equal("COMPLETED", task.GetProperty("Status").GetString());
        Assert.Equal("12", task.GetProperty("Moved").GetString());
        Assert.Equal(12, (await sqs.GetQueueAttributesAsync(sourceUrl, ["ApproximateNumberOfMessages"])).ApproximateNumberOfMessages);
    }

    [Fact]
    public async Task Topic_PublishReachesTheSubscribedQueue()
    {
        using var sqs = Sqs();
        using var agent = Agent.WithAccount();
        using var client = agent.CreateClient();

        var subscriptions = await Agent.ViewAsync(client, "Subscriptions", "SNS Topic", "events");
        var publish = await Agent.ViewAsync(client, "Publish", "SNS Topic", "events");
        var (published, _) = await Agent.PostAsync(client, "publishmessage", "SNS Topic", "events", new { body = "news", subject = "Hello" });
        var (badSubject, badSubjectBody) = await Agent.PostAsync(client, "publishmessage", "SNS Topic", "events", new { body = "news", subject = "line\nbreak" });

        Assert.Single(subscriptions.GetProperty("Subscriptions").EnumerateArray());
        Assert.NotEqual(0, publish.GetProperty("MaxSubjectLength").GetInt32());
        Assert.Equal(HttpStatusCode.OK, published);
        Assert.Equal(HttpStatusCode.BadRequest, badSubject);
        Assert.NotEmpty(Message(badSubjectBody));
        var received = await sqs.ReceiveMessageAsync(new ReceiveMessageRequest((await sqs.GetQueueUrlAsync("events-sink")).QueueUrl) { MaxNumberOfMessages = 10 });
        Assert.Contains(received.Messages, m => m.Body.Contains("news"));
    }

    [Fact]
    public async Task Rule_EnableAndDisable()
    {
        using var agent = Agent.WithAccount();
        using var client = agent.CreateClient();

        var offered = await Agent.ViewAsync(client, "enablerule", "EventBridge Rule", "nightly");
        var (enabled, _) = await Agent.PostAsync(client, "enablerule", "EventBridge Rule", "nightly", new { });
        var afterEnable = await Agent.ViewAsync(client, "Details", "EventBridge Rule", "nightly");
        var (disabled, _) = await Agent.PostAsync(client, "disablerule", "EventBridge Rule", "nightly", new { });
        var afterDisable = await Agent.ViewAsync(client, "Details", "EventBridge Rule", "nightly");

        Assert.Equal("EnableRule", offered.GetProperty("Operations")[0].GetProperty("Name").GetString());
        Assert.Equal(HttpStatusCode.OK, enabled);
        Assert.Equal("ENABLED", Agent.Property(afterEnable, "State"));
        Assert.Equal(HttpStatusCode.OK, disabled);
        Assert.Equal("DISABLED", Agent.Property(afterDisable, "State"));
    }

    [Fact]
    public async Task Function_InvokeIsListedInTriggerAndHistory()
    {
        using var agent = Agent.WithAccount();
        using var client = agent.CreateClient();

        var (invoked, invokedBody) = await Agent.PostAsync(client, "invokefunction", "Lambda Function", "worker", new { payload = "{\"order\":7}" });
        var (badPayload, _) = await Agent.PostAsync(client, "invokefunction", "Lambda Function", "worker", new { payload = "{not json" });
        var trigger = await Agent.ViewAsync(client, "Trigger", "Lambda Function", "worker");
        var history = await Agent.ViewAsync(client, "History", "Lambda Function", "worker", extra: "&Hours=1");

        Assert.Equal(HttpStatusCode.OK, invoked);
        Assert.True(Result(invokedBody).GetProperty("Success").GetBoolean());
        Assert.Equal(HttpStatusCode.BadRequest, badPayload);
        Assert.Contains("7", trigger.GetProperty("Invocations")[0].GetProperty("Response").GetString());
        Assert.Equal(1, history.GetProperty("Hours").GetInt32());
        Assert.Single(history.GetProperty("Invocations").EnumerateArray());
        Assert.Equal("12", history.GetProperty("TotalInvocations").GetString());
    }

    [Fact]
    public async Task Alarm_HistoryAndActions()
    {
        using var agent = Agent.WithAccount();
        using var client = agent.CreateClient();

        var history = await Agent.ViewAsync(client, "History", "CloudWatch Alarm", "high-errors", extra: "&Page=1");
        var (disabled, _) = await Agent.PostAsync(client, "disablealarmactions", "CloudWatch Alarm", "high-errors", new { });
        var afterDisable = await Agent.ViewAsync(client, "disablealarmactions", "CloudWatch Alarm", "high-errors");
        var (enabled, _) = await Agent.PostAsync(client, "enablealarmactions", "CloudWatch Alarm", "high-errors", new { });
        var afterEnable = await Agent.ViewAsync(client, "Details", "CloudWatch Alarm", "high-errors");

        Assert.Equal(["Alarm updated from OK to ALARM", "Alarm \"high-errors\" created"], history.GetProperty("Items").EnumerateArray().Select(i => i.GetProperty("Summary").GetString()));
        Assert.Equal(HttpStatusCode.OK, disabled);
        Assert.Equal("No (its actions are disabled)", Agent.Property(afterDisable, "Alarm enabled"));
        Assert.Equal("EnableAlarmActions", afterDisable.GetProperty("Operations")[0].GetProperty("Name").GetString());
        Assert.Equal(HttpStatusCode.OK, enabled);
        Assert.Equal("Yes", Agent.Property(afterEnable, "Alarm enabled"));
    }
}

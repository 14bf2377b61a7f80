/*
 * Contract for console links. Every method takes the region, plus whatever identifies the resource
 * for that service: a queue URL, a topic ARN, an event bus and rule name, or a function or alarm
 * name.
 */
using Amazon;

namespace Gallerel.Agent.Aws.Services;

/// <summary>
/// Builds links to the AWS Management Console, so the Gallerel UI can show a link directly to a monitored resource.
/// </summary>
public interface IAwsConsoleLinkService
{
    /// <summary>
    /// The console home page of a region.
    /// </summary>
    string GetConsoleHomeUrl(string region);

    string GetSqsQueueUrl(string region, string queueUrl);

    string GetSnsTopicUrl(string region, string topicArn);

    string GetEventBridgeRuleUrl(string region, string eventBusName, string ruleName);

    string GetLambdaFunctionUrl(string region, string functionName);

    string GetCloudWatchAlarmUrl(string region, string alarmName);
}

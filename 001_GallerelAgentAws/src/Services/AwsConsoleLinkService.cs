/*
 * Links to the AWS Management Console for a region and for each kind of monitored resource, in the
 * partition of the region (aws, aws-cn or aws-us-gov).
 */
using System.Net;

namespace Gallerel.Agent.Aws.Services;

public class AwsConsoleLinkService : IAwsConsoleLinkService
{
	/// <summary>
	/// The partition of a region: "aws-cn" for cn-*, "aws-us-gov" for us-gov-*, else "aws".
	/// </summary>
	public static string GetPartition(string region)
	{
		if (region.StartsWith("cn-", StringComparison.OrdinalIgnoreCase))
			return "aws-cn";
		return region.StartsWith("us-gov-", StringComparison.OrdinalIgnoreCase) ? "aws-us-gov" : "aws";
	}

	private static string ConsoleHost(string region) => GetPartition(region) switch
	{
		"aws-cn" => "console.amazonaws.cn",
		"aws-us-gov" => "console.amazonaws-us-gov.com",
		_ => "console.aws.amazon.com"
	};

	/// <summary>
	/// A service page of the console; the account view's "global" region takes the default region.
	/// </summary>
	private static string Page(string region, string service, string fragment = "")
	{
		var query = region == "global" ? string.Empty : $"?region={region}";
		return $"https://{ConsoleHost(region)}/{service}/home{query}{fragment}";
	}

	public string GetConsoleHomeUrl(string region) => Page(region, "console");

	public string GetSqsQueueUrl(string region, string queueUrl)
		=> Page(region, "sqs/v3", $"#/queues/{WebUtility.UrlEncode(queueUrl)}");

	public string GetSnsTopicUrl(string region, string topicArn)
		=> Page(region, "sns/v3", $"#/topic/{topicArn}");

	public string GetEventBridgeRuleUrl(string region, string eventBusName, string ruleName)
		=> Page(region, "events", $"#/eventbus/{Uri.EscapeDataString(eventBusName)}/rules/{Uri.EscapeDataString(ruleName)}");

	public string GetLambdaFunctionUrl(string region, string functionName)
		=> Page(region, "lambda", $"#/functions/{Uri.EscapeDataString(functionName)}");

	public string GetCloudWatchAlarmUrl(string region, string alarmName)
		=> Page(region, "cloudwatch", $"#alarmsV2:alarm/{Uri.EscapeDataString(alarmName)}");
}

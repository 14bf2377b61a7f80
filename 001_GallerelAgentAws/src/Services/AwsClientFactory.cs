/*
 * Builds the AWS clients of an account in a region. The account's access key and secret are used
 * when set, else the SDK's default credentials. When the standard AWS_ENDPOINT_URL environment
 * variable is set, every client is sent to that endpoint and signed for the region asked for, so each
 * region reaches its own data there.
 */
using Amazon;
using Amazon.Account;
using Amazon.CloudWatch;
using Amazon.EventBridge;
using Amazon.Lambda;
using Amazon.Replacement;
using Amazon.Runtime;
using Amazon.SecurityToken;
using Amazon.SimpleNotificationService;
using Amazon.SQS;
using Gallerel.Agent.Aws.Settings;

namespace Gallerel.Agent.Aws.Services;

/// <summary>
/// Each Get method builds a new client on every call and hands it to the caller, who owns and
/// disposes it. SQS, SNS and STS clients go through Configure, while EventBridge, Lambda,
/// CloudWatch and Account clients go through ConfigureReplacement.
/// </summary>
public class AwsClientFactory : IAwsClientFactory
{
	/// <summary>
	/// The variable is read from the environment on each access and is not cached, so a change to
	/// it affects every client built afterwards.
	/// </summary>
	private static string? EndpointUrl => Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");

	public IAmazonSQS GetSqsClient(AccountSettings account, string region)
		=> new AmazonSQSClient(GetCredentials(account), Configure(new AmazonSQSConfig(), region));

	public IAmazonSimpleNotificationService GetSnsClient(AccountSettings account, string region)
		=> new AmazonSimpleNotificationServiceClient(GetCredentials(account), Configure(new AmazonSimpleNotificationServiceConfig(), region));

	public IAmazonEventBridge GetEventBridgeClient(AccountSettings account, string region)
		=> new AmazonEventBridgeClient(GetCredentials(account), ConfigureReplacement(new AmazonEventBridgeConfig(), region));

	public IAmazonLambda GetLambdaClient(AccountSettings account, string region)
		=> new AmazonLambdaClient(GetCredentials(account), ConfigureReplacement(new AmazonLambdaConfig(), region));

	public IAmazonCloudWatch GetCloudWatchClient(AccountSettings account, string region)
		=> new AmazonCloudWatchClient(GetCredentials(account), ConfigureReplacement(new AmazonCloudWatchConfig(), region));

	public IAmazonSecurityTokenService GetSecurityTokenServiceClient(AccountSettings account, string region)
		=> new AmazonSecurityTokenServiceClient(GetCredentials(account), Configure(new AmazonSecurityTokenServiceConfig(), region));

	public IAmazonAccount GetAccountClient(AccountSettings account, string region)
		=> new AmazonAccountClient(GetCredentials(account), ConfigureReplacement(new AmazonAccountConfig(), region));

	/// <summary>
	/// A null, empty or blank AccessKeyId falls back to the SDK's default credential chain.
	/// Otherwise the key id is trimmed of surrounding spaces, while the secret is passed unchanged.
	/// </summary>
	private static AWSCredentials GetCredentials(AccountSettings account)
		=> string.IsNullOrWhiteSpace(account.AccessKeyId)
			? FallbackCredentialsFactory.GetCredentials()
			: new BasicAWSCredentials(account.AccessKeyId.Trim(), account.SecretAccessKey);

	private static T Configure<T>(T config, string region) where T : ClientConfig
	{
		// With the variable unset, only RegionEndpoint is set; for example, "eu-west-1" resolves
		// to that region's endpoint. With it set, RegionEndpoint is left untouched, and the URL
		// plus AuthenticationRegion "eu-west-1" are used instead. A value made only of spaces
		// counts as set here.
		if (string.IsNullOrEmpty(EndpointUrl))
		{
			config.RegionEndpoint = RegionEndpoint.GetBySystemName(region);
		}
		else
		{
			config.ServiceURL = EndpointUrl;
			config.AuthenticationRegion = region;
		}

		return config;
	}

	/// <summary>
	/// Unlike Configure, this assigns RegionEndpoint on every call. ServiceURL and
	/// AuthenticationRegion are added afterwards, and only when the variable is set.
	/// </summary>
	private static T ConfigureReplacement<T>(T config, string region) where T : ServiceConfig
	{
		config.RegionEndpoint = RegionEndpoint.GetBySystemName(region);
		if (!string.IsNullOrEmpty(EndpointUrl))
		{
			config.ServiceURL = EndpointUrl;
			config.AuthenticationRegion = region;
		}

		return config;
	}
}

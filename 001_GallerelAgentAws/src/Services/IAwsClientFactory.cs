/*
 * A single contract for getting AWS service clients. Every method takes one of the configured
 * accounts and a region name, so one account can be monitored in many regions. There is one method
 * per service the agent calls: queues, topics, event rules, functions, metrics and alarms, the
 * token service, and the account service.
 */
using Amazon;
using Amazon.Account;
using Amazon.CloudWatch;
using Amazon.EventBridge;
using Amazon.Lambda;
using Amazon.SecurityToken;
using Amazon.SimpleNotificationService;
using Amazon.SQS;
using Gallerel.Agent.Aws.Settings;

namespace Gallerel.Agent.Aws.Services;

/// <summary>
/// Creates AWS clients for an account in a region.
/// </summary>
public interface IAwsClientFactory
{
    IAmazonSQS GetSqsClient(AccountSettings account, string region);

    IAmazonSimpleNotificationService GetSnsClient(AccountSettings account, string region);

    IAmazonEventBridge GetEventBridgeClient(AccountSettings account, string region);

    IAmazonLambda GetLambdaClient(AccountSettings account, string region);

    IAmazonCloudWatch GetCloudWatchClient(AccountSettings account, string region);

    IAmazonSecurityTokenService GetSecurityTokenServiceClient(AccountSettings account, string region);

    IAmazonAccount GetAccountClient(AccountSettings account, string region);
}

/*
 * Stand-in for AWSSDK.EventBridge: the client, requests, responses and constants the agent uses,
 * sent in the awsJson 1.1 protocol (X-Amz-Target AWSEvents.*), signing name "events".
 */
using Amazon.EventBridge.Model;
using Amazon.Replacement;
using Amazon.Runtime;

namespace Amazon.EventBridge
{
    /// <summary>
    /// No static values, unlike the SDK's RuleState with ENABLED and DISABLED.
    /// </summary>
    public class RuleState(string value) : ConstantClass(value);

    public class AmazonEventBridgeConfig : ServiceConfig;

    /// <summary>
    /// Six operations only; the SDK's IAmazonEventBridge also declares PutEvents, PutRule,
    /// PutTargets and more.
    /// </summary>
    public interface IAmazonEventBridge : IDisposable
    {
        Task<ListEventBusesResponse> ListEventBusesAsync(ListEventBusesRequest request, CancellationToken cancellationToken = default);

        Task<ListRulesResponse> ListRulesAsync(ListRulesRequest request, CancellationToken cancellationToken = default);

        Task<DescribeRuleResponse> DescribeRuleAsync(DescribeRuleRequest request, CancellationToken cancellationToken = default);

        Task<ListTargetsByRuleResponse> ListTargetsByRuleAsync(ListTargetsByRuleRequest request, CancellationToken cancellationToken = default);

        Task<EnableRuleResponse> EnableRuleAsync(EnableRuleRequest request, CancellationToken cancellationToken = default);

        Task<DisableRuleResponse> DisableRuleAsync(DisableRuleRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonEventBridgeClient(AWSCredentials? credentials, AmazonEventBridgeConfig config)
        : ServiceClient(credentials, config, "events"), IAmazonEventBridge
    {
        private Task<T> CallAsync<T>(string operation, object request, CancellationToken cancellationToken) where T : AmazonWebServiceResponse, new()
            => JsonCallAsync<T>("AWSEvents." + operation, "1.1", request, cancellationToken);

        public Task<ListEventBusesResponse> ListEventBusesAsync(ListEventBusesRequest request, CancellationToken cancellationToken = default)
            => CallAsync<ListEventBusesResponse>("ListEventBuses", request, cancellationToken);

        public Task<ListRulesResponse> ListRulesAsync(ListRulesRequest request, CancellationToken cancellationToken = default)
            => CallAsync<ListRulesResponse>("ListRules", request, cancellationToken);

        public Task<DescribeRuleResponse> DescribeRuleAsync(DescribeRuleRequest request, CancellationToken cancellationToken = default)
            => CallAsync<DescribeRuleResponse>("DescribeRule", request, cancellationToken);

        public Task<ListTargetsByRuleResponse> ListTargetsByRuleAsync(ListTargetsByRuleRequest request, CancellationToken cancellationToken = default)
            => CallAsync<ListTargetsByRuleResponse>("ListTargetsByRule", request, cancellationToken);

        public Task<EnableRuleResponse> EnableRuleAsync(EnableRuleRequest request, CancellationToken cancellationToken = default)
            => CallAsync<EnableRuleResponse>("EnableRule", request, cancellationToken);

        public Task<DisableRuleResponse> DisableRuleAsync(DisableRuleRequest request, CancellationToken cancellationToken = default)
            => CallAsync<DisableRuleResponse>("DisableRule", request, cancellationToken);
    }
}

namespace Amazon.EventBridge.Model
{
    public class ListEventBusesRequest : AmazonWebServiceRequest
    {
        public string? NextToken { get; set; }
    }

    public class EventBus
    {
        public string? Name { get; set; }
        public string? Arn { get; set; }
    }

    public class ListEventBusesResponse : AmazonWebServiceResponse
    {
        public List<EventBus>? EventBuses { get; set; }
        public string? NextToken { get; set; }
    }

    public class ListRulesRequest : AmazonWebServiceRequest
    {
        public string? EventBusName { get; set; }
        public string? NextToken { get; set; }
    }

    /// <summary>
    /// Only Name, Arn and State are kept; the SDK's Rule also has EventPattern, ScheduleExpression,
    /// Description and EventBusName, so those cannot be read from a ListRules result here.
    /// </summary>
    public class Rule
    {
        public string? Name { get; set; }
        public string? Arn { get; set; }
        public RuleState? State { get; set; }
    }

    public class ListRulesResponse : AmazonWebServiceResponse
    {
        public List<Rule>? Rules { get; set; }
        public string? NextToken { get; set; }
    }

    public class DescribeRuleRequest : AmazonWebServiceRequest
    {
        public string? Name { get; set; }
        public string? EventBusName { get; set; }
    }

    public class DescribeRuleResponse : AmazonWebServiceResponse
    {
        public string? Name { get; set; }
        public string? Arn { get; set; }
        public RuleState? State { get; set; }
        public string? EventPattern { get; set; }
        public string? ScheduleExpression { get; set; }
        public string? Description { get; set; }
        public string? ManagedBy { get; set; }
    }

    public class ListTargetsByRuleRequest : AmazonWebServiceRequest
    {
        public string? Rule { get; set; }
        public string? EventBusName { get; set; }
        public string? NextToken { get; set; }
    }

    public class DeadLetterConfig
    {
        public string? Arn { get; set; }
    }

    /// <summary>
    /// Only Id, Arn and DeadLetterConfig are kept, while the SDK's Target also has Input,
    /// InputPath, RoleArn and RetryPolicy.
    /// </summary>
    public class Target
    {
        public string? Id { get; set; }
        public string? Arn { get; set; }
        public DeadLetterConfig? DeadLetterConfig { get; set; }
    }

    public class ListTargetsByRuleResponse : AmazonWebServiceResponse
    {
        public List<Target>? Targets { get; set; }
        public string? NextToken { get; set; }
    }

    public class EnableRuleRequest : AmazonWebServiceRequest
    {
        public string? Name { get; set; }
        public string? EventBusName { get; set; }
    }

    public class EnableRuleResponse : AmazonWebServiceResponse;

    public class DisableRuleRequest : AmazonWebServiceRequest
    {
        public string? Name { get; set; }
        public string? EventBusName { get; set; }
    }

    public class DisableRuleResponse : AmazonWebServiceResponse;
}

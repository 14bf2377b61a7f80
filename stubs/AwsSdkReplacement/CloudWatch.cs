/*
 * Stand-in for AWSSDK.CloudWatch: the client, requests, responses and constants the agent uses,
 * sent in the awsJson 1.0 protocol (X-Amz-Target GraniteServiceVersion20100801.*), signing name
 * "monitoring".
 */
using Amazon.CloudWatch.Model;
using Amazon.Replacement;
using Amazon.Runtime;

namespace Amazon.CloudWatch
{
    public class ScanBy(string value) : ConstantClass(value)
    {
        /// <summary>
        /// Only TimestampDescending is defined; the SDK's ScanBy also has TimestampAscending.
        /// </summary>
        public static readonly ScanBy TimestampDescending = new("TimestampDescending");
    }

    /// <summary>
    /// No static values are defined, unlike the SDK's StateValue with ALARM, INSUFFICIENT_DATA and
    /// OK, so any value has to come from the constructor.
    /// </summary>
    public class StateValue(string value) : ConstantClass(value);

    /// <summary>
    /// No static values, unlike the SDK's Statistic with Average, Maximum, Minimum, SampleCount and
    /// Sum.
    /// </summary>
    public class Statistic(string value) : ConstantClass(value);

    /// <summary>
    /// No static values, unlike the SDK's ComparisonOperator with GreaterThanThreshold,
    /// LessThanThreshold and the other threshold comparisons.
    /// </summary>
    public class ComparisonOperator(string value) : ConstantClass(value);

    /// <summary>
    /// No static values, unlike the SDK's HistoryItemType with Action, ConfigurationUpdate and
    /// StateUpdate.
    /// </summary>
    public class HistoryItemType(string value) : ConstantClass(value);

    public class AmazonCloudWatchConfig : ServiceConfig;

    /// <summary>
    /// Declares five operations, far fewer than the SDK's IAmazonCloudWatch, which also has
    /// PutMetricData, PutMetricAlarm, ListMetrics and others.
    /// </summary>
    public interface IAmazonCloudWatch : IDisposable
    {
        Task<GetMetricDataResponse> GetMetricDataAsync(GetMetricDataRequest request, CancellationToken cancellationToken = default);

        Task<DescribeAlarmsResponse> DescribeAlarmsAsync(DescribeAlarmsRequest request, CancellationToken cancellationToken = default);

        Task<DescribeAlarmHistoryResponse> DescribeAlarmHistoryAsync(DescribeAlarmHistoryRequest request, CancellationToken cancellationToken = default);

        Task<EnableAlarmActionsResponse> EnableAlarmActionsAsync(EnableAlarmActionsRequest request, CancellationToken cancellationToken = default);

        Task<DisableAlarmActionsResponse> DisableAlarmActionsAsync(DisableAlarmActionsRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonCloudWatchClient(AWSCredentials? credentials, AmazonCloudWatchConfig config)
        : ServiceClient(credentials, config, "monitoring"), IAmazonCloudWatch
    {
        private Task<T> CallAsync<T>(string operation, object request, CancellationToken cancellationToken) where T : AmazonWebServiceResponse, new()
            => JsonCallAsync<T>("GraniteServiceVersion20100801." + operation, "1.0", request, cancellationToken);

        public Task<GetMetricDataResponse> GetMetricDataAsync(GetMetricDataRequest request, CancellationToken cancellationToken = default)
            => CallAsync<GetMetricDataResponse>("GetMetricData", request, cancellationToken);

        public Task<DescribeAlarmsResponse> DescribeAlarmsAsync(DescribeAlarmsRequest request, CancellationToken cancellationToken = default)
            => CallAsync<DescribeAlarmsResponse>("DescribeAlarms", request, cancellationToken);

        public Task<DescribeAlarmHistoryResponse> DescribeAlarmHistoryAsync(DescribeAlarmHistoryRequest request, CancellationToken cancellationToken = default)
            => CallAsync<DescribeAlarmHistoryResponse>("DescribeAlarmHistory", request, cancellationToken);

        public Task<EnableAlarmActionsResponse> EnableAlarmActionsAsync(EnableAlarmActionsRequest request, CancellationToken cancellationToken = default)
            => CallAsync<EnableAlarmActionsResponse>("EnableAlarmActions", request, cancellationToken);

        public Task<DisableAlarmActionsResponse> DisableAlarmActionsAsync(DisableAlarmActionsRequest request, CancellationToken cancellationToken = default)
            => CallAsync<DisableAlarmActionsResponse>("DisableAlarmActions", request, cancellationToken);
    }
}

namespace Amazon.CloudWatch.Model
{
    public class Dimension
    {
        public string? Name { get; set; }
        public string? Value { get; set; }
    }

    public class Metric
    {
        public string? Namespace { get; set; }
        public string? MetricName { get; set; }
        public List<Dimension>? Dimensions { get; set; }
    }

    public class MetricStat
    {
        public Metric? Metric { get; set; }
        public int? Period { get; set; }
        public string? Stat { get; set; }
    }

    public class MetricDataQuery
    {
        public string? Id { get; set; }
        public MetricStat? MetricStat { get; set; }
        public bool? ReturnData { get; set; }
    }

    public class GetMetricDataRequest : AmazonWebServiceRequest
    {
        public List<MetricDataQuery>? MetricDataQueries { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string? NextToken { get; set; }
        public ScanBy? ScanBy { get; set; }
    }

    public class MetricDataResult
    {
        public string? Id { get; set; }
        public List<DateTime>? Timestamps { get; set; }
        public List<double>? Values { get; set; }
    }

    public class GetMetricDataResponse : AmazonWebServiceResponse
    {
        public List<MetricDataResult>? MetricDataResults { get; set; }
        public string? NextToken { get; set; }
    }

    public class DescribeAlarmsRequest : AmazonWebServiceRequest
    {
        public List<string>? AlarmNames { get; set; }
        public List<string>? AlarmTypes { get; set; }
        public int? MaxRecords { get; set; }
        public string? NextToken { get; set; }
    }

    public class MetricAlarm
    {
        public string? AlarmName { get; set; }
        public string? AlarmArn { get; set; }
        public string? AlarmDescription { get; set; }
        public bool? ActionsEnabled { get; set; }
        public StateValue? StateValue { get; set; }
        public string? StateReason { get; set; }
        public DateTime? StateUpdatedTimestamp { get; set; }
        public string? MetricName { get; set; }
        public string? Namespace { get; set; }
        public Statistic? Statistic { get; set; }
        public string? ExtendedStatistic { get; set; }
        public ComparisonOperator? ComparisonOperator { get; set; }
        public double? Threshold { get; set; }
        public int? EvaluationPeriods { get; set; }
        public int? Period { get; set; }
    }

    public class CompositeAlarm
    {
        public string? AlarmName { get; set; }
        public string? AlarmArn { get; set; }
        public string? AlarmDescription { get; set; }
        public string? AlarmRule { get; set; }
        public bool? ActionsEnabled { get; set; }
        public StateValue? StateValue { get; set; }
        public string? StateReason { get; set; }
        public DateTime? StateUpdatedTimestamp { get; set; }
    }

    public class DescribeAlarmsResponse : AmazonWebServiceResponse
    {
        public List<MetricAlarm>? MetricAlarms { get; set; }
        public List<CompositeAlarm>? CompositeAlarms { get; set; }
        public string? NextToken { get; set; }
    }

    public class DescribeAlarmHistoryRequest : AmazonWebServiceRequest
    {
        public string? AlarmName { get; set; }
        public List<string>? AlarmTypes { get; set; }
        public int? MaxRecords { get; set; }
        public ScanBy? ScanBy { get; set; }
        public string? NextToken { get; set; }
    }

    public class AlarmHistoryItem
    {
        public string? AlarmName { get; set; }
        public DateTime? Timestamp { get; set; }
        public HistoryItemType? HistoryItemType { get; set; }
        public string? HistorySummary { get; set; }
    }

    public class DescribeAlarmHistoryResponse : AmazonWebServiceResponse
    {
        public List<AlarmHistoryItem>? AlarmHistoryItems { get; set; }
        public string? NextToken { get; set; }
    }

    public class EnableAlarmActionsRequest : AmazonWebServiceRequest
    {
        public List<string>? AlarmNames { get; set; }
    }

    public class EnableAlarmActionsResponse : AmazonWebServiceResponse;

    public class DisableAlarmActionsRequest : AmazonWebServiceRequest
    {
        public List<string>? AlarmNames { get; set; }
    }

    public class DisableAlarmActionsResponse : AmazonWebServiceResponse;
}

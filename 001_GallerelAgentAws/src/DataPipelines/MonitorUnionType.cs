using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.Aws.DataPipelines.Account.Monitoring.Models;
using Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.Models;
using Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring.Models;
using Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring.Models;
using Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring.Models;
using Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring.Models;

namespace Gallerel.Agent.Aws.DataPipelines;

/// <summary>
/// Union type for the monitoring pipelines. The source type property selects the set of resource related properties.
/// </summary>
public class MonitorUnionType : UnionTypeBase<SourceType>
{
	/// <summary>
	/// The interval between collections of monitored resources.
	/// </summary>
	public TimeSpan ResourceUpdateInterval { get; set; }

	/// <summary>
	/// Payload for AI Diagnostics (AWS Bedrock AgentCore) monitoring (SourceType.MonitoringAiDiagnosticsStatus).
	/// </summary>
	public AIDiagnosticsUnionType? AIDiagnosticsType { get; set; }

	/// <summary>
	/// Payload for Account monitoring (SourceType.MonitoringAccount).
	/// </summary>
	public AccountMonitoringUnionType? AccountMonitoringType { get; set; }

	/// <summary>
	/// Payload for SQS monitoring (SourceType.MonitoringSqsQueue / MonitoringSqsDeadLetterQueue).
	/// </summary>
	public SqsMonitoringUnionType? SqsMonitoringType { get; set; }

	/// <summary>
	/// Payload for SNS monitoring (SourceType.MonitoringSnsTopic).
	/// </summary>
	public SnsMonitoringUnionType? SnsMonitoringType { get; set; }

	/// <summary>
	/// Payload for EventBridge monitoring (SourceType.MonitoringEventBridgeBus).
	/// </summary>
	public EventBridgeMonitoringUnionType? EventBridgeMonitoringType { get; set; }

	/// <summary>
	/// Payload for Lambda monitoring (SourceType.MonitoringLambda).
	/// </summary>
	public LambdaMonitoringUnionType? LambdaMonitoringType { get; set; }

	/// <summary>
	/// Payload for CloudWatch alarm monitoring (SourceType.MonitoringCloudWatchAlarm).
	/// </summary>
	public CloudWatchAlarmMonitoringUnionType? CloudWatchAlarmMonitoringType { get; set; }
}

/*
 * Carries one Lambda function's timeout, metric sums and effective thresholds from the collector
 * to the processor. Metrics are nullable doubles, and the state texts default to empty strings.
 */
namespace Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring.Models;

public class LambdaFunctionData : AwsResourceData
{
	/// <summary>
	/// When this is 0 or less, the processor skips the duration check entirely.
	/// </summary>
	public int TimeoutSeconds { get; set; }

	public double? Invocations { get; set; }

	public double? Errors { get; set; }

	public double? Throttles { get; set; }

	public double? DeadLetterErrors { get; set; }

	public double? MaxDurationMilliseconds { get; set; }

	public int ErrorsWarning { get; set; }

	public int ErrorsError { get; set; }

	public int ThrottlesWarning { get; set; }

	public int DeadLetterErrorsWarning { get; set; }

	public int DurationWarningPercentOfTimeout { get; set; }

	public string State { get; set; } = string.Empty;

	public string StateReason { get; set; } = string.Empty;

	public string LastUpdateStatus { get; set; } = string.Empty;

	public string LastUpdateStatusReason { get; set; } = string.Empty;
}

/*
 * Lambda thresholds: errors warn at 1 and fail at 5, throttles and dead-letter errors warn at 1,
 * and duration warns past 80 percent of the function timeout; each has a nullable per-function
 * override.
 */
using Gallerel.Agent.Aws.Settings.Base;

namespace Gallerel.Agent.Aws.Settings.Lambda;

public class LambdaConfiguration : ServiceConfigurationBase
{
	public int ErrorsWarning { get; set; } = 1;

	public int ErrorsError { get; set; } = 5;

	public int ThrottlesWarning { get; set; } = 1;

	public int DeadLetterErrorsWarning { get; set; } = 1;

	/// <summary>
	/// Percent of the function timeout beyond which the agent raises a Warning event on Lambda duration.
	/// </summary>
	public int DurationWarningPercentOfTimeout { get; set; } = 80;

	public List<SpecificLambdaFunction> SpecificFunctions { get; set; } = [];
}

public class SpecificLambdaFunction : SpecificResourceSettings
{
	public int? ErrorsWarning { get; set; }

	public int? ErrorsError { get; set; }

	public int? ThrottlesWarning { get; set; }

	public int? DeadLetterErrorsWarning { get; set; }

	public int? DurationWarningPercentOfTimeout { get; set; }
}

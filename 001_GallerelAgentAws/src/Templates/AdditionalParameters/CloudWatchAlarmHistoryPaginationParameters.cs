/*
 * Binds an optional Page query value, defaulting to 1, for the alarm history template.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.Aws.Templates.AdditionalParameters;


[AdditionalParameters("CloudWatch Alarm_History")]
public class CloudWatchAlarmHistoryPaginationParameters : PaginationParametersBase
{
	[FromQuery]
	public int Page { get; set; } = 1;
}

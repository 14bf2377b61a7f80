/*
 * Binds optional From and To query strings for the queue messages template; both stay null when
 * absent and are not parsed here.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.Aws.Templates.AdditionalParameters;

[AdditionalParameters("SQS Queue_Messages")]
public class SqsQueueMessagesParameters : PaginationParametersBase
{
	/// <summary>
	/// Start timestamp filter for messages.
	/// </summary>
	[FromQuery]
	public string? From { get; set; }

	/// <summary>
	/// End timestamp filter for messages.
	/// </summary>
	[FromQuery]
	public string? To { get; set; }
}

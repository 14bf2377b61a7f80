/*
 * Binds an optional Page query value, defaulting to 1, for the dead-letter messages template.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.Aws.Templates.AdditionalParameters;

[AdditionalParameters("SQS Dead-Letter Queue_Messages")]
public class SqsMessagesPaginationParameters : PaginationParametersBase
{
	[FromQuery]
	public int Page { get; set; } = 1;
}

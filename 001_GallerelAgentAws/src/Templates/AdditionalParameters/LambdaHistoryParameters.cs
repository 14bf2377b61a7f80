/*
 * Binds an optional Hours query value for the Lambda history template; null when absent.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.Aws.Templates.AdditionalParameters;




[AdditionalParameters("Lambda Function_History")]
public class LambdaHistoryParameters : PaginationParametersBase
{
	[FromQuery]
	public int? Hours { get; set; }
}

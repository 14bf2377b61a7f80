/*
 * The resource categories of this agent, each with its name and id from ResourceCategoryNames and
 * ResourceCategoryIds.
 */
using Gallerel.Agent.Aws.Models;

namespace Gallerel.Agent.Aws.Services;

/// <summary>
/// A resource category: the name the web client and the action routes use, and its id.
/// </summary>
public sealed record CategoryType(string Name, int CategoryId);

public class CategoryTypeService
{
	public CategoryType Account { get; } = new(ResourceCategoryNames.ACCOUNT, ResourceCategoryIds.ACCOUNT);

	public CategoryType SqsQueue { get; } = new(ResourceCategoryNames.SQSQUEUE, ResourceCategoryIds.SQSQUEUE);

	public CategoryType SqsDeadLetterQueue { get; } = new(ResourceCategoryNames.SQSDEADLETTERQUEUE, ResourceCategoryIds.SQSDEADLETTERQUEUE);

	public CategoryType SnsTopic { get; } = new(ResourceCategoryNames.SNSTOPIC, ResourceCategoryIds.SNSTOPIC);

	public CategoryType EventBridgeRule { get; } = new(ResourceCategoryNames.EVENTBRIDGERULE, ResourceCategoryIds.EVENTBRIDGERULE);

	public CategoryType LambdaFunction { get; } = new(ResourceCategoryNames.LAMBDAFUNCTION, ResourceCategoryIds.LAMBDAFUNCTION);

	public CategoryType CloudWatchAlarm { get; } = new(ResourceCategoryNames.CLOUDWATCHALARM, ResourceCategoryIds.CLOUDWATCHALARM);

	public CategoryType AiDiagnostics { get; } = new(ResourceCategoryNames.AIDIAGNOSTICS, ResourceCategoryIds.AIDIAGNOSTICS);
}

/*
 * Category names, each paired by member name with the id of the same name in ResourceCategoryIds.
 * Any edit to these strings, even to spacing or punctuation, counts as a change of name.
 */
namespace Gallerel.Agent.Aws.Models;

/// <summary>
/// Names of the AWS resource categories.
/// The Gallerel platform identifies a category by id, but the name is what fields are bound to and what is persisted in the database as MetaDataCategory.
/// The id and the name of a category must therefore never change, or existing resources are no longer recognized.
/// </summary>
public static class ResourceCategoryNames
{
    public const string ACCOUNT = "AWS Account";
    public const string SQSQUEUE = "SQS Queue";
    public const string SQSDEADLETTERQUEUE = "SQS Dead-Letter Queue";
    public const string SNSTOPIC = "SNS Topic";
    public const string EVENTBRIDGERULE = "EventBridge Rule";
    public const string LAMBDAFUNCTION = "Lambda Function";
    public const string CLOUDWATCHALARM = "CloudWatch Alarm";
    public const string AIDIAGNOSTICS = "AI Diagnostics";
}

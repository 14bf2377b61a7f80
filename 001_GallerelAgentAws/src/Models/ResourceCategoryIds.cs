/*
 * Fixed numeric ids, each paired by member name with the matching constant in
 * ResourceCategoryNames. Number 7 is not assigned, and AI diagnostics sits apart at 100.
 */
namespace Gallerel.Agent.Aws.Models;

/// <summary>
/// Numeric ids of the AWS resource categories.
/// The Gallerel platform identifies a category by id, but the name is what fields are bound to and what is persisted in the database as MetaDataCategory.
/// The id and the name of a category must therefore never change, or existing resources are no longer recognized.
/// </summary>
public static class ResourceCategoryIds
{
    public const int ACCOUNT = 1;
    public const int SQSQUEUE = 2;
    public const int SQSDEADLETTERQUEUE = 3;
    public const int SNSTOPIC = 4;
    public const int EVENTBRIDGERULE = 5;
    public const int LAMBDAFUNCTION = 6;
    public const int CLOUDWATCHALARM = 8;
    public const int AIDIAGNOSTICS = 100;
}

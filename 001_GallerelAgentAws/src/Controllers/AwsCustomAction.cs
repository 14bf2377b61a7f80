/*
 * Record describing one custom operator action; its HTTP Method defaults to GET.
 */
namespace Gallerel.Agent.Aws.Controllers;

public sealed record AwsCustomAction(string CategoryName, string Name, string ActionId, string DisplayName, string Description, string Method = "GET");

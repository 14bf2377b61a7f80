/*
 * Invocation history for each function, keyed by account display name, region and function name.
 * Add records one invocation, and Get returns that function's records.
 */
namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Keeps the last invocations of each Lambda function.
/// Each function keeps its own list.
/// </summary>
public interface ILambdaInvocationLog
{
    void Add(string accountDisplayName, string region, string functionName, LambdaInvocationRecord invocation);

    IReadOnlyList<LambdaInvocationRecord> Get(string accountDisplayName, string region, string functionName);
}

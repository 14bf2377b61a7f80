/*
 * Keeps a bounded, newest-first list of invocation records for each account, region and function,
 * held only in process memory. Add and Get share one concurrent dictionary of lists. Each list is
 * locked while it is changed or copied, so concurrent requests never see a half-updated history.
 */
using System.Collections.Concurrent;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// The Agent's view of a Lambda invocation, as shown on the "Invocations" tab of the Send page.
/// </summary>
public sealed record LambdaInvocationRecord(
    DateTime TriggeredUtc,
    bool Succeeded,
    string Status,
    long DurationMilliseconds,
    string RequestId,
    string? Payload,
    string? Response,
    string? LogTail);

/// <summary>
/// Remembers, for each function, the invocations made from the "Test message" flows of the
/// "Send" page, so the user can come back and inspect them after closing that modal.
///
/// The history lives in the Agent process memory and is not persisted: it is an aid while the
/// Agent is running, not a permanent audit trail.
/// </summary>
public sealed class LambdaInvocationLog : ILambdaInvocationLog
{
    /// <summary>
    /// Newest first, and bounded, so a busy function cannot grow the Agent's memory without end.
    /// </summary>
    public const int MaxPerFunction = 25;

    /// <summary>
    /// Keys compare without regard to case, so 'Prod|us-east-1|Fn' and 'prod|US-EAST-1|fn' share
    /// one history.
    /// </summary>
    private readonly ConcurrentDictionary<string, List<LambdaInvocationRecord>> _invocations =
        new(StringComparer.OrdinalIgnoreCase);

    /// <inheritdoc />
    public void Add(string accountDisplayName, string region, string functionName, LambdaInvocationRecord invocation)
    {
        var key = Key(accountDisplayName, region, functionName);

        // Two concurrent first calls may both build a list, but only one is stored and handed to
        // both, so the lock below always guards the shared instance.
        var invocations = _invocations.GetOrAdd(key, _ => new List<LambdaInvocationRecord>());

        // The dictionary only guards its own slots and List is not thread-safe, so the insert and
        // the trim happen together under the list's own lock.
        lock (invocations)
        {
            invocations.Insert(0, invocation);

            if (invocations.Count > MaxPerFunction)
            {
                // Example: the 26th Add leaves 26 entries, and RemoveRange(25, 1) drops the oldest
                // one, which sits at the end.
                invocations.RemoveRange(MaxPerFunction, invocations.Count - MaxPerFunction);
            }
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<LambdaInvocationRecord> Get(string accountDisplayName, string region, string functionName)
    {
        if (!_invocations.TryGetValue(Key(accountDisplayName, region, functionName), out var invocations))
        {
            return [];
        }

        lock (invocations)
        {
            // Returns a copy taken under the lock, so callers can enumerate it while later Adds
            // change the live list.
            return [.. invocations];
        }
    }

    private static string Key(string accountDisplayName, string region, string functionName)
        => $"{accountDisplayName}|{region}|{functionName}";
}

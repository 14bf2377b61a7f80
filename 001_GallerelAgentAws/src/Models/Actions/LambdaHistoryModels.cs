/*
 * Records and a view model carry ready-to-display strings for invocation-history and alarm-history
 * pages.
 */
namespace Gallerel.Agent.Aws.Models.Actions;

public sealed record LambdaHistoryPeriod(int Hours, string DisplayName, string ActiveClass);

public sealed record LambdaHistoryRow(
    string Timestamp,
    string Invocations,
    string Errors,
    string Throttles,
    string RowClass);

public sealed class CloudWatchAlarmHistoryViewModel : AwsActionViewModel
{
    public List<CloudWatchAlarmHistoryRow> Items { get; set; } = [];

    /// <summary>
    /// Computed from Items on every read, so it is false for the default empty list and follows any
    /// replacement list.
    /// </summary>
    public bool HasItems => Items.Count > 0;

    public object? Pagination { get; set; }

    public int MaxListedItems { get; set; }
}

public sealed record CloudWatchAlarmHistoryRow(
    string Timestamp,
    string Type,
    string Summary);

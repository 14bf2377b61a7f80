/*
 * Carries a topic's subscriptions for the view-topic action as protocol, endpoint and status rows.
 * The list starts empty, so HasSubscriptions is false until rows are added.
 */
namespace Gallerel.Agent.Aws.Models.Actions;

/// <summary>
/// Compact shape for the view-topic action: each subscription as a small
/// table-friendly row.
/// </summary>
public sealed class SnsTopicDetailsViewModel : AwsActionViewModel
{
    public List<SnsSubscriptionRow> Subscriptions { get; set; } = [];
    public bool HasSubscriptions => Subscriptions.Count > 0;
}

public sealed record SnsSubscriptionRow(
    string Protocol,
    string Endpoint,
    string Status);

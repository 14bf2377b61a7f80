namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// The extra SNS settings a user can enter when they test a receiver (topic) with their own
/// message instead of the sample one.
///
/// All fields except the message are optional.
/// </summary>
public sealed record SnsPublishInput(string Message, string? Subject, string? MessageGroupId, string? MessageDeduplicationId, string? Attributes);

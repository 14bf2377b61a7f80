/*
 * Defines what the panel needs to edit alert thresholds, list menu operations with their
 * confirmation and success texts, and report what an operation returned. AwsThreshold picks its
 * input kind from Choices alone: any entry makes it a pick, and an empty list makes it a number
 * capped by Max, so IsChoice and IsNumber are always opposites. AwsActionResult is built through
 * Succeeded or Failed, which set Success and so the derived Code.
 */
namespace Gallerel.Agent.Aws.Models.Actions;

/// <summary>One name/value block shown with its icon and title.</summary>
public sealed record AwsParentDetail(string Label, string Value, string Icon, string Title);

/// <summary>
/// One editable threshold row: a pick from <see cref="Choices" /> when there are any,
/// otherwise a number bounded by <see cref="Max" />.
/// </summary>
public sealed class AwsThreshold
{
    public required string Key { get; init; }

    /// <summary>Label of the input.</summary>
    public required string Label { get; init; }

    /// <summary>Current value, the account's where <see cref="IsSpecific" /> is false.</summary>
    public required string Value { get; init; }

    /// <summary>Where the shown value comes from, true only when this SQS queue has its own.</summary>
    public bool IsSpecific { get; init; }

    /// <summary>Wording for the small badge, "Account default" or "Specific".</summary>
    public string Source => IsSpecific ? "Specific" : "Account default";

    /// <summary>
    /// DefaultValue starts empty rather than null, so readers need no null check, and nothing here
    /// ties it to Value.
    /// </summary>
    public string DefaultValue { get; init; } = string.Empty;

    /// <summary>The pick's allowed values, none on a number.</summary>
    public List<AwsChoice> Choices { get; init; } = [];

    /// <summary>Upper bound of a number's input.</summary>
    public int Max { get; init; } = int.MaxValue;

    /// <summary>
    /// Both flags read Choices on every access, so adding to the list after init turns a number row
    /// into a pick.
    /// </summary>
    public bool IsChoice => Choices.Count > 0;
    public bool IsNumber => Choices.Count == 0;
}

/// <summary>One value the picking threshold accepts.</summary>
/// <param name="Value">What is saved, also shown.</param>
/// <param name="Selected">Selection marker for the option.</param>
public sealed record AwsChoice(string Value, string Selected);

/// <summary>
/// One operation a user can run from the menu.
/// </summary>
public sealed class AwsOperation
{
    /// <summary>Name of the operation.</summary>
    public required string Name { get; init; }

    /// <summary>Verb shown on the menu.</summary>
    public required string DisplayName { get; init; }

    /// <summary>Font Awesome class.</summary>
    public string Icon { get; init; } = "fa-play";

    /// <summary>Bootstrap btn color class.</summary>
    public string ButtonClass { get; init; } = "btn-secondary";

    /// <summary>
    /// Question the panel asks before sending the request.
    /// </summary>
    public required string ConfirmMessage { get; init; }

    /// <summary>Message shown when the operation succeeded.</summary>
    public required string SuccessMessage { get; init; }
}

/// <summary>What an operation returned.</summary>
public sealed class AwsActionResult
{
    /// <summary>
    /// Success defaults to false, so a result created without setting it reads as Failed in Code.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>Bare word for the envelope's code member.</summary>
    public string Code => Success ? "OK" : "Failed";

    /// <summary>Toast heading.</summary>
    public string Title { get; init; } = string.Empty;
    public required string Message { get; init; }
    /// <summary>
    /// ErrorMessage is optional even on failure, so consumers must allow null here.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Succeeded leaves ErrorMessage null, so only failed results can carry one.
    /// </summary>
    public static AwsActionResult Succeeded(string title, string message) =>
        new() { Success = true, Title = title, Message = message };

    public static AwsActionResult Failed(string title, string message, string? errorMessage = null) =>
        new() { Success = false, Title = title, Message = message, ErrorMessage = errorMessage };
}

/*
 * Holds everything an action page renders: the identity of the resource, property rows,
 * operations, current values and thresholds. ParentDetails is rebuilt on every read, from four
 * fixed rows (account, account ID, region, ARN) followed by one row per entry in Properties. Left
 * and right halves split that list, and the left side takes the extra row when the count is odd: 4
 * fixed rows plus 3 properties gives 7 rows, 4 on the left and 3 on the right. Because the list is
 * rebuilt each time, properties added later appear on the next read. The Has flags are derived
 * from the list counts. AddProperty converts the value with ToString and stores "-" for null or
 * blank text, so AddProperty("X", 5) stores "5". AwsProperty is the label and value pair used by
 * both Properties and CurrentValues.
 */
namespace Gallerel.Agent.Aws.Models.Actions;

/// <summary>
/// View model for an action inside the agent executable.
/// </summary>
public class AwsActionViewModel
{
    /// <summary>
    /// This is the backing field of Title. While it is null or empty, Title returns ActionName.
    /// Setting Title to an empty string therefore brings the fallback back, and the title shown
    /// then follows any later change to ActionName.
    /// </summary>
    private string? title;

    /// <summary>Gets or sets the display title. Defaults to the action name.</summary>
    public string Title { get => string.IsNullOrEmpty(title) ? ActionName : title; set => title = value; }

    /// <summary>Gets or sets the original action name requested by the client.</summary>
    public string ActionName { get; set; } = string.Empty;

    /// <summary>Gets or sets the resource name, for example a queue, topic or function name.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Gets or sets the action category name.</summary>
    public string CategoryName { get; set; } = string.Empty;

    /// <summary>Gets or sets the URL to the resource in the AWS console.</summary>
    public string LinkToAwsConsole { get; set; } = string.Empty;

    /// <summary>Gets or sets the configured account display name.</summary>
    public string AccountDisplayName { get; set; } = string.Empty;

    /// <summary>Gets or sets the AWS account id.</summary>
    public string AccountId { get; set; } = string.Empty;

    /// <summary>Gets or sets the AWS region.</summary>
    public string Region { get; set; } = string.Empty;

    /// <summary>Gets or sets the Amazon Resource Name, when one could be determined.</summary>
    public string Arn { get; set; } = string.Empty;

    /// <summary>Gets or sets a value indicating whether the action encountered an error.</summary>
    public bool HasError { get; set; }

    /// <summary>Gets or sets the error message.</summary>
    public string ErrorMessage { get; set; } = string.Empty;

    /// <summary>Gets the property rows shown on the details tab.</summary>
    public List<AwsProperty> Properties { get; set; } = [];

    /// <summary>Gets the parent details shown at the top of the action page.</summary>
    public List<AwsParentDetail> ParentDetails =>
        new List<AwsParentDetail>
        {
            new AwsParentDetail("Account", AccountDisplayName, "fab fa-fw fa-aws", "Display name of the AWS account in the agent configuration"),
            new AwsParentDetail("Account ID", AccountId, "far fa-fw fa-credit-card", "AWS account id"),
            new AwsParentDetail("Region", Region, "far fa-fw fa-map-pin", "AWS region"),
            new AwsParentDetail("ARN", Arn, "far fa-fw fa-fingerprint", "Amazon Resource Name"),
        }.Concat(Properties.Select(p => new AwsParentDetail(p.Label, p.Value, "far fa-fw fa-info-circle", p.Label))).ToList();

    /// <summary>Gets the left half of <see cref="ParentDetails" />, or "top row" in the UI.</summary>
    public List<AwsParentDetail> LeftParentDetails => ParentDetails.Take((ParentDetails.Count + 1) / 2).ToList();

    /// <summary>Gets the right half of <see cref="ParentDetails" />, or "bottom row" in the UI.</summary>
    public List<AwsParentDetail> RightParentDetails => ParentDetails.Skip((ParentDetails.Count + 1) / 2).ToList();

    /// <summary>Gets or sets the action description.</summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>Gets the operations that can be run on the resource.</summary>
    public List<AwsOperation> Operations { get; set; } = [];

    /// <summary>Gets the current metric values shown on the status tab.</summary>
    public List<AwsProperty> CurrentValues { get; set; } = [];

    /// <summary>Gets the thresholds shown on the status tab.</summary>
    public List<AwsThreshold> Thresholds { get; set; } = [];

    /// <summary>Gets a value indicating whether the resource has operations.</summary>
    public bool HasOperations => Operations.Count > 0;

    /// <summary>Gets a value indicating whether there are current values.</summary>
    public bool HasCurrentValues => CurrentValues.Count > 0;

    /// <summary>Gets a value indicating whether there are thresholds.</summary>
    public bool HasThresholds => Thresholds.Count > 0;

    /// <summary>Gets or sets a value indicating whether the thresholds are material-specific or fall back to the defaults.</summary>
    public bool HasSpecificThresholds { get; set; }

    /// <summary>Adds a property row.</summary>
    public void AddProperty(string label, object? value) =>
        Properties.Add(new AwsProperty(label, value?.ToString() is { } text && !string.IsNullOrWhiteSpace(text) ? text : "-"));
}

/// <summary>A single label and value row.</summary>
public sealed record AwsProperty(string Label, string Value);

namespace Gallerel.Libraries.Agent.Dtos.Actions;

/// <summary>
/// Body of an action POST; Data is a JSON text of the action's fields.
/// </summary>
public class ActionPostRequestDto
{
    public string CategoryName { get; set; } = string.Empty;

    public string ResourceName { get; set; } = string.Empty;

    public string ApplicationName { get; set; } = string.Empty;

    public string Data { get; set; } = string.Empty;
}

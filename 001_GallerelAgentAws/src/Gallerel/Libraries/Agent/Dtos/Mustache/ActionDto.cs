namespace Gallerel.Libraries.Agent.Dtos.Mustache;

/// <summary>
/// An action the web client offers on a resource of a category.
/// </summary>
public class ActionDto
{
    public Guid ActionId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string Method { get; set; } = string.Empty;

    public List<FieldDto> Fields { get; set; } = [];
}

public class FieldDto
{
    public string Name { get; set; } = string.Empty;

    public FieldTypeDto FieldType { get; set; }

    public string Description { get; set; } = string.Empty;
}

public enum FieldTypeDto
{
    ReadOnly,
    text
}

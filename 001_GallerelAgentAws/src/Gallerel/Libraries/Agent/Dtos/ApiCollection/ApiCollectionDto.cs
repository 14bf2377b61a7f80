namespace Gallerel.Libraries.Agent.Dtos.ApiCollection;

/// <summary>
/// Collection+JSON answer of the action routes.
/// </summary>
public class ApiCollectionDto
{
    public CollectionDto Collection { get; set; } = new();
}

public class CollectionDto
{
    public string Version { get; set; } = string.Empty;

    public Uri? Href { get; set; }

    public List<ItemDto> Items { get; set; } = [];

    public List<TemplateDto> Template { get; set; } = [];

    public ErrorDto? Error { get; set; }
}

public class ItemDto
{
    public object? Data { get; set; }
}

public class ErrorDto
{
    public string Code { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;
}

/// <summary>
/// One named Mustache template.
/// </summary>
public class TemplateDto
{
    public string Name { get; set; } = string.Empty;

    public string Content { get; set; } = string.Empty;

    public bool IsEditable { get; set; }
}

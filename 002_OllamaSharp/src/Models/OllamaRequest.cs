namespace OllamaSharp.Models;

/// <summary>
/// Base of the requests sent to the server; custom headers travel with the request.
/// </summary>
public abstract class OllamaRequest
{
    public Dictionary<string, string> CustomHeaders { get; } = [];
}

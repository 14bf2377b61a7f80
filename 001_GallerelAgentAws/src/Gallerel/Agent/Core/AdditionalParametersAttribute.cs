namespace Gallerel.Agent.Core;

/// <summary>
/// Marks a class whose properties are extra query parameters of the template route named by the key
/// ("{Category}_{Action}").
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AdditionalParametersAttribute(string templateKey) : Attribute
{
    public string TemplateKey { get; } = templateKey;
}

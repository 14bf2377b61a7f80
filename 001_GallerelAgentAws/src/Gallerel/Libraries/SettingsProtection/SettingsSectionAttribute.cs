namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Names the section of the settings document a model binds to and is saved under. A root object
/// puts its properties at the document root; Order fixes the order of the sections in the document.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class SettingsSectionAttribute(string key) : Attribute
{
    public string Key { get; } = key;

    public int Order { get; set; }

    public bool RootObject { get; set; }
}

/// <summary>
/// Marks a value that is stored protected in the settings document; on a dictionary, its values.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ProtectAttribute : Attribute
{
}
